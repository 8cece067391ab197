/*
 * Declares a single outcome value, Canceled.
 */
namespace MessageArchiver
{
    enum ReturnValue
    {
        Canceled
    }
}
