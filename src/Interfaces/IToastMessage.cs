/*
 * Shows a text message as either a long or a short toast.
 */
namespace ZalriTix.Interfaces
{
    public interface IToastMessage
    {
        void LongMessage(string strMessage);
        void ShortMessage(string strMessage);
    }
}
