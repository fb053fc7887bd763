/*
 * Builds a page for a page-model type, with optional init data.
 */
using System;
using Xamarin.Forms;

namespace Thread.Xamarin.Interfaces
{
    public interface IFreshPageModelResolver
    {
        Page ResolvePageModel(Type type, object data = null);
    }
}
