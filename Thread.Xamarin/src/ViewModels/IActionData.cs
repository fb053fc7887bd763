/*
 * Contract for data that exposes a read-only Action string.
 */
namespace Thread.Xamarin.ViewModels
{
    public interface IActionData
    {
        string Action { get; }
    }
}
