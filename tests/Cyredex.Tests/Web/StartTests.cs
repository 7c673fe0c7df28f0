/*
 * Integration tests of how each host admits callers: the desktop host signs its local user in
 * through /desktop/start with the launcher's token, the server's background proxy answers only
 * requests carrying the desktop header, and the mobile API accepts a bearer token issued by
 * /api/auth/login. Tests in the xUnit collection "web" do not run in parallel with one another.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Cyredex.Tests.Web;

[Collection("web")]
public class StartTests(DesktopAppFactory desktop, ServerAppFactory server)
{
    [Fact]
    public async Task Desktop_start_signs_the_local_user_in_only_with_the_launchers_token()
    {
        // Redirects are not followed, so the 302 and its Location header can be checked.
        var client = desktop.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        Assert.Equal("ok", await client.GetStringAsync("/desktop/ping"));
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/desktop/start?token=wrong")).StatusCode);
        // Before sign-in, a protected endpoint answers 403 rather than redirecting to a login
        // page.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/StylePresets/List")).StatusCode);

        var start = await client.GetAsync($"/desktop/start?token={DesktopAppFactory.Token}");
        Assert.Equal(HttpStatusCode.Redirect, start.StatusCode);
        Assert.Equal("/Video/MyVideos", start.Headers.Location?.OriginalString);

        // The same client sends the cookie set by the start response, since WebApplicationFactory
        // clients keep cookies by default.
        var presets = await client.GetAsync("/StylePresets/List");
        Assert.Equal(HttpStatusCode.OK, presets.StatusCode);
        // A fresh data folder has no presets, so the list is an empty JSON array.
        Assert.Equal("[]", await presets.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Server_background_proxy_answers_only_the_desktop_app()
    {
        var client = server.CreateClient();
        // Without the header the route answers 404, as if it did not exist.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/desktop/backgrounds/videos?q=sea")).StatusCode);

        var request = new HttpRequestMessage(HttpMethod.Get, "/api/desktop/backgrounds/videos?q=sea");
        request.Headers.Add("X-Cyredex-Desktop", "1");
        var response = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(0, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("totalResults").GetInt32());
    }

    [Fact]
    public async Task Mobile_api_takes_the_bearer_token_that_identity_issues()
    {
        // The account must exist before logging in with its credentials.
        await server.EnsureCreatorAsync();
        var client = server.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/mobile/catalog/reciters")).StatusCode);

        var login = await client.PostAsJsonAsync("/api/auth/login", new { email = ServerAppFactory.Email, password = ServerAppFactory.Password });
        login.EnsureSuccessStatusCode();
        var token = JsonDocument.Parse(await login.Content.ReadAsStringAsync()).RootElement.GetProperty("accessToken").GetString();

        // DefaultRequestHeaders applies to every later request on this client.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/mobile/catalog/reciters")).StatusCode);
    }
}
