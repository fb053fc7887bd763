// Stand-in for the FreshMvvm package's page models: the base page model, page model resolution (page type named
// after the model type) and the core navigation methods a page model calls.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IPageModelCoreMethods CoreMethods { get; set; }

        public virtual void Init(object initData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WireEvents(Page page)
        {
            page.Appearing += ViewIsAppearing;
            page.Disappearing += ViewIsDisappearing;
        }
    }

    public static class FreshPageModelResolver
    {
        /// <summary>
        /// Builds the model, then its page (the model type's full name with ViewModel replaced by Page), wires the
        /// page's appearing events and core methods, hands the data to Init and only then binds the page to the model.
        /// </summary>
        public static Page ResolvePageModel(Type type, object data)
        {
            var model = (FreshBasePageModel)FreshIOC.Container.Resolve(type);
            var pageType = type.Assembly.GetType(type.FullName.Replace("ViewModel", "Page"))
                ?? throw new InvalidOperationException($"No page for {type.FullName}");
            var page = (Page)Activator.CreateInstance(pageType);

            model.WireEvents(page);
            model.CoreMethods = new PageModelCoreMethods(page);
            model.Init(data);
            page.BindingContext = model;
            return page;
        }
    }

    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page) : base(page)
        {
        }
    }

    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(bool animate) where T : FreshBasePageModel;
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;
        Task PushPageModel(Type pageModelType, bool animate);
        Task PopPageModel(bool modal = false, bool animate = true);
        Task DisplayAlert(string title, string message, string cancel);
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page _page;

        public PageModelCoreMethods(Page page) => _page = page;

        public Task PushPageModel<T>(bool animate) where T : FreshBasePageModel => PushPageModel(typeof(T), null, false, animate);

        public Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel =>
            PushPageModel(typeof(T), data, modal, animate);

        public Task PushPageModel(Type pageModelType, bool animate) => PushPageModel(pageModelType, null, false, animate);

        /// <summary>A modal page goes on the modal stack inside a navigation container of its own.</summary>
        private Task PushPageModel(Type pageModelType, object data, bool modal, bool animate)
        {
            var page = FreshPageModelResolver.ResolvePageModel(pageModelType, data);
            return modal
                ? _page.Navigation.PushModalAsync(new FreshNavigationContainer(page), animate)
                : _page.Navigation.PushAsync(page, animate);
        }

        public Task PopPageModel(bool modal = false, bool animate = true) =>
            modal ? _page.Navigation.PopModalAsync(animate) : _page.Navigation.PopAsync(animate);

        public Task DisplayAlert(string title, string message, string cancel) => _page.DisplayAlert(title, message, cancel);
    }
}
