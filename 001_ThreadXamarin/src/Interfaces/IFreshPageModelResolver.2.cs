using System;
using Xamarin.Forms;

namespace Thread.Xamarin.Interfaces
{
    public interface IFreshPageModelResolver
    {
        /// <summary>
        /// Builds the page for the given page-model type, passing data to it.
        /// </summary>
        Page ResolvePageModel(Type type, object data = null);
    }
}
