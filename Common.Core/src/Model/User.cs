namespace Common.Core.Model
{
	/// <summary>
	/// Пользователь, которого предлагает и возвращает ChooseUsersPage
	/// </summary>
	public class User
	{
		public string Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Фотография; если пусто, показываются инициалы
		/// </summary>
		public string PhotoUrl { get; set; }
	}
}
