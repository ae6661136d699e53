/*
 * Callback signature carrying a confirmed message of the day and its collective.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public delegate void MessageOfTheDayConfirmedDelegate(string collective, string message);
}
