/*
 * Wraps FreshMvvm's static page-model resolver in the app's IFreshPageModelResolver interface, so
 * callers depend on the interface and not the static call.
 */
using System;
using FreshMvvm;
using Thread.Xamarin.Interfaces;
using Xamarin.Forms;

namespace Thread.Xamarin.Helpers
{
    public class PageModelResolver : IFreshPageModelResolver
    {
        public PageModelResolver()
        {
        }

        public Page ResolvePageModel(Type type, object data = null)
        {
            return FreshPageModelResolver.ResolvePageModel(type, data);
        }
    }
}
