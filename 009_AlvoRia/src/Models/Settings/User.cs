/*
 * Holds the user's name, company, email, password and login hash as plain settable properties.
 */
namespace AlvoRia.Models.Settings
{
	public class User
	{
		public string Name { get; set; }
		public string CompanyName { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public string LoginHash { get; set; }
	}
}
