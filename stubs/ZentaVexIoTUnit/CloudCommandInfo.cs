// Stand-in for the cloud Web API client library: the reply to a command upload.
namespace ZentaVexIoTUnit
{
    /// <summary>
    /// The reply the cloud gives to a command upload.
    /// </summary>
    public class CloudCommandInfo
    {
        /// <summary>
        /// Gets or sets the id that names the response resource of the command.
        /// </summary>
        public string command_id { get; set; }
    }
}
