namespace Common.Core.Model
{
	/// <summary>
	/// A user that ChooseUsersPage offers and returns.
	/// </summary>
	public class User
	{
		public string Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// The picture; empty shows the initials.
		/// </summary>
		public string PhotoUrl { get; set; }
	}
}
