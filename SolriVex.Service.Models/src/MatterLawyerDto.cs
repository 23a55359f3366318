/*
 * Holds a lawyer's name, position, phone and email, set through the constructor.
 */
namespace SolriVex.Service.Models
{
    public class MatterLawyerDto
    {
        public string Name { get; set; }
        public string Position { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }

        public MatterLawyerDto(string name, string position, string phone, string email)
        {
            Name = name;
            Position = position;
            Phone = phone;
            Email = email;
        }

        /// <summary>
        /// A shallow copy, which is independent here because every property is an immutable string.
        /// </summary>
        public MatterLawyerDto Clone() => (MatterLawyerDto)MemberwiseClone();
    }
}
