/*
 * Tells apart unhandled exceptions from the current AppDomain and from the dispatcher.
 */
namespace BootstrapperUI
{
    public enum UnhandledExceptionKind
    {
        CurrentDomain,
        Dispatcher
    }
}
