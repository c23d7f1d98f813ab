using UnityEngine;
using Xunit;

public class LoginTests
{
	public const string MenuLoginScene = @"
Panel
  MenuLogin
    + MenuLogin AccountFlipper=@AccountFlipper
  AccountFlipper
    + FlipOnY
";

	[Fact]
	public void RegisterCreatesTheAccountAndItsOkLogsIn()
	{
		using (Host host = new Host())
		{
			host.Scene(MenuLoginScene);
			host.Run();
			host.Send("MenuLogin", "CreateAccount");
			host.Type("PopUpRegister/Anchor/Name", "newcomer");
			host.Type("PopUpRegister/Anchor/Password", "secret");
			host.Type("PopUpRegister/Anchor/Email", "newcomer@example.com");
			host.Send("PopUpRegister", "OnSubmit");

			Assert.Contains(host.server.Players, p => p.name == "newcomer" && p.email == "newcomer@example.com");
			Assert.False(host.Exists("PopUpRegister"));
			Assert.Equal("PopUpRegistrationOK", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Assert.Equal("MenuAvatar", Application.loadedLevelName);
			Assert.Equal("", host.errors.ToString());
		}
	}
}
