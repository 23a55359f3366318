namespace PelvaNix.AuthClient.Responses
{
    public class CreateLoginResponse
    {
        public string[] Errors { get; set; } = new string[0];
        public int LoginId { get; set; }
        public int PartyId { get; set; }
        public string Username { get; set; }
        public string Name { get; set; }
        public bool IsAdmin { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }
}
