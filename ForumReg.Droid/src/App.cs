using System;
using Common.Core;
using Xamarin.Forms;

namespace ForumReg.Droid
{
	/// <summary>
	/// ForumReg: registration at the forum, for its users (module FORUMREG, object FORUM).
	/// </summary>
	public class App : ApplicationBase
	{
		/// <summary>
		/// The server's address when none is saved yet: this machine, unless FORUMREG_URL names another.
		/// </summary>
		public static string DefaultServerUrl => Environment.GetEnvironmentVariable("FORUMREG_URL") ?? "http://127.0.0.1:5080/webservice.asmx";

		public override string SystemModule => "FORUMREG";
		public override string CurrentObject => "FORUM";
		public override string AppId => "forumreg.droid";
		public override string AppName => "ForumReg";
		public override string DefaultUrl => DefaultServerUrl;
		public override Color MainAppColor => Color.FromHex("#1565C0");

		public override bool ShowAddUrlButton => true;
		public override bool CheckNetworkStatusSwitch => true;
		public override bool AllowForgotPassword => true;
		public override bool AllowSmsAuth => true;
		public override bool AllowEmailAuth => true;
		public override bool AllowQrAuth => true;
		public override bool AllowGoogleAuth => true;
		public override bool AllowFacebookAuth => true;
		public override bool AllowSignatureAuth => true;

		protected override Page CreateMainPage() => new MainPage();
	}
}
