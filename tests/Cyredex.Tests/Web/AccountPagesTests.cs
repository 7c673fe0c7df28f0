using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class AccountPagesTests(ServerAppFactory server)
{
    [Fact]
    public async Task Login_form_signs_the_creator_in()
    {
        await server.EnsureCreatorAsync();
        var client = server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var response = await ServerAppFactory.PostLoginAsync(client, ServerAppFactory.Password);

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/Content", response.Headers.Location?.OriginalString);
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Identity.Application="));
    }

    [Fact]
    public async Task Wrong_password_shows_the_form_again_with_the_error()
    {
        await server.EnsureCreatorAsync();
        var client = server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var response = await ServerAppFactory.PostLoginAsync(client, "Wrong-pass1");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Email ose fjalëkalim i gabuar.", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
    }
}
