namespace Conet.Models
{
    /// <summary>
    /// A notification definition of a product, kept by callers in ConetManager.NotificationInfo.
    /// </summary>
    public class Notification
    {
    }
}
