namespace BelteNex.Services.Models
{
    /// <summary>
    /// The sign-in reply: the reason text ("Login Success" on success) and, on success, the
    /// signed-in user.
    /// </summary>
    public class LoginResponse
    {
        public string Reason { get; set; }
        public int UserID { get; set; }
        public int ClientID { get; set; }
        public string UserName { get; set; }
    }
}
