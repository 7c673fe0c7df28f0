#pragma warning disable 1591
namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_Layout.cshtml")]
    internal sealed partial class Views_Shared__Layout
    {
        private sealed partial class lq
        {
            private readonly Views_Shared__Layout dcg;

            internal lq(Views_Shared__Layout page) => dcg = page;
        }

        /// <summary>
        /// One menu entry: the link to the action, with the label that <see cref="lq"/> writes.
        /// </summary>
        private async Task MenuLinkAsync(string cssClass, string? href, Func<Task> label)
        {
            WriteLiteral("<a class=\"" + cssClass + "\" href=\"");
            Write(href);
            WriteLiteral("\">");
            await label();
            WriteLiteral("</a>\n");
        }

        private async Task DropdownAsync(Func<Task> label, params (string? Href, Func<Task> Label)[] items)
        {
            WriteLiteral("<li class=\"nav-item dropdown\"><a class=\"nav-link dropdown-toggle\" href=\"#\" role=\"button\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\">");
            await label();
            WriteLiteral("</a>\n<div class=\"dropdown-menu\">\n");
            foreach (var (href, itemLabel) in items)
                await MenuLinkAsync("dropdown-item", href, itemLabel);
            WriteLiteral("</div></li>\n");
        }

        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            var menu = new lq(this);
            WriteLiteral("<!DOCTYPE html>\n<html lang=\"sq\">\n<head>\n    <meta charset=\"utf-8\" />\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />\n    <title>");
            Write(ViewData["Title"]);
            WriteLiteral(" · Cyredex</title>\n");
            if (ViewData["Description"] is string description)
            {
                WriteLiteral("    <meta name=\"description\" content=\"");
                Write(description);
                WriteLiteral("\" />\n");
            }
            if (ViewData["OgImage"] is string ogImage)
            {
                WriteLiteral("    <meta property=\"og:image\" content=\"");
                Write(ogImage);
                WriteLiteral("\" />\n");
            }
            WriteLiteral(@"    <link rel=""stylesheet"" href=""https://cdnjs.cloudflare.com/ajax/libs/bootstrap/5.3.3/css/bootstrap.min.css"" />
    <link rel=""stylesheet"" href=""https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.5.2/css/all.min.css"" />
    <link rel=""stylesheet"" href=""/css/site.css"" />
</head>
<body>
<nav class=""navbar navbar-expand-lg bg-body-tertiary border-bottom mb-3"">
<div class=""container-fluid"">
<a class=""navbar-brand"" href=""/"">Cyredex</a>
<button class=""navbar-toggler"" type=""button"" data-bs-toggle=""collapse"" data-bs-target=""#mainMenu"" aria-controls=""mainMenu"" aria-expanded=""false"" aria-label=""Menu""><span class=""navbar-toggler-icon""></span></button>
<div class=""collapse navbar-collapse"" id=""mainMenu"">
<ul class=""navbar-nav me-auto"">
");
            if (User.Identity?.IsAuthenticated == true)
            {
                await DropdownAsync(menu.WriteVideosLabelAsync,
                    (Url.Action("Create", "Video", new { type = "Quran" }), menu.WriteQuranVideoMenuItemAsync),
                    (Url.Action("Create", "Video", new { type = "Hadith" }), menu.WriteHadithVideoMenuItemAsync),
                    (Url.Action("Batch", "Video"), menu.WriteVideoLabelAsync),
                    (Url.Action("MyVideos", "Video"), menu.WriteMyVideosLabelAsync));
                await DropdownAsync(menu.WriteYouTubeVideosLabelAsync,
                    (Url.Action("Create", "Mushaf"), menu.WriteMushafYouTubeMenuItemAsync),
                    (Url.Action("Index", "Mushaf"), menu.WriteMyVideosLabelAsync));
                await DropdownAsync(menu.WritePostsLabelAsync,
                    (Url.Action("Create", "Post"), menu.WritePostMenuItemAsync),
                    (Url.Action("MyPosts", "Post"), menu.WritePostsLabelAsync));
                await DropdownAsync(menu.WritePageLabelAsync,
                    (Url.Action("Index", "Content"), menu.WritePageLabelAsync),
                    (Url.Action("Create", "Content", new { kind = "Article" }), menu.WriteTextPostMenuItemAsync),
                    (Url.Action("Create", "Content", new { kind = "Book" }), menu.WritePdfBookMenuItemAsync),
                    (Url.Action("Create", "Content", new { kind = "Video" }), menu.WritePageVideoMenuItemAsync),
                    (Url.Action("Create", "Video", new { type = "Quran" }), menu.WritePageQuranVideoMenuItemAsync),
                    (Url.Action("Create", "Mushaf"), menu.WritePageMushafYouTubeMenuItemAsync));
                WriteLiteral("<li class=\"nav-item\">");
                await MenuLinkAsync("nav-link", Url.Action("Index", "Collaborate"), menu.WriteTranslationsLabelAsync);
                WriteLiteral("</li>\n<li class=\"nav-item\">");
                await MenuLinkAsync("nav-link", Url.Action("Browse", "Backgrounds"), menu.WriteWallpapersLabelAsync);
                WriteLiteral("</li>\n");
                await DropdownAsync(menu.WriteSettingsLabelAsync,
                    (Url.Action("Index", "Settings"), menu.WritePageSettingsMenuItemAsync),
                    (Url.Action("Browse", "Backgrounds"), menu.WriteWallpaperMenuItemAsync),
                    (Url.Action("Members", "Organization"), menu.WriteMembersMenuItemAsync),
                    (Url.Action("Activity", "Organization"), menu.WriteActivityMenuItemAsync));
            }
            WriteLiteral("</ul>\n");
            if (User.Identity?.IsAuthenticated == true)
            {
                WriteLiteral("<form class=\"d-flex\" method=\"post\" action=\"");
                Write(Url.Action("Logout", "Account"));
                WriteLiteral("\">");
                Write(Html.AntiForgeryToken());
                WriteLiteral("<span class=\"navbar-text me-2\">");
                Write(User.Identity.Name);
                WriteLiteral("</span><button type=\"submit\" class=\"btn btn-sm btn-outline-secondary\"><i class=\"fa-solid fa-right-from-bracket\"></i></button></form>\n");
            }
            else
            {
                await MenuLinkAsync("btn btn-sm btn-primary", Url.Action("Login", "Account"), menu.WriteLoginLabelAsync);
            }
            WriteLiteral("</div>\n</div>\n</nav>\n<main class=\"container\">\n");
            foreach (var (key, css) in new[] { ("Error", "danger"), ("LimitError", "warning"), ("Success", "success"), ("SiteMessage", "info") })
            {
                if (TempData[key] is string message && message.Length > 0)
                {
                    WriteLiteral("<div class=\"alert alert-" + css + "\" role=\"alert\">");
                    Write(message);
                    WriteLiteral("</div>\n");
                }
            }
            Write(RenderBody());
            WriteLiteral("\n</main>\n<script src=\"https://cdnjs.cloudflare.com/ajax/libs/bootstrap/5.3.3/js/bootstrap.bundle.min.js\"></script>\n");
            Write(await RenderSectionAsync("Scripts", required: false));
            WriteLiteral("\n</body>\n</html>\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
