/*
 * Signature for a callback that takes no arguments and returns nothing.
 */
namespace Shared.Client.Logic;

public delegate void FinishProfileSwitchDelegate();
