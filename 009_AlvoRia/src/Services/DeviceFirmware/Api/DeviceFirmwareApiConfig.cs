/*
 * Holds the server address and the Basic-auth username and password that DeviceFirmwareApi reads
 * each time it builds a request.
 */
namespace AlvoRia.Services.DeviceFirmware.Api
{
    public class DeviceFirmwareApiConfig
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public DeviceFirmwareApiConfig(string url, string username, string password)
        {
            this.Url = url;
            this.Username = username;
            this.Password = password;
        }
    }
}
