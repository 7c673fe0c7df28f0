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
    #nullable restore
    using Cyredex.Web.ViewModels;

    #line default
    #line hidden
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Razor.TagHelpers;

    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Site/Download.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Site_Download : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Cyredex.Web.ViewModels.SiteDownloadViewModel>
    {
        static string Info(SiteDownloadFile file) => (file.Version == null ? "" : "Versioni " + file.Version + ", ") + $"{Math.Round(file.SizeBytes / (1024.0 * 1024))} MB";
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
  
    ViewData["Title"] = "Shkarko aplikacionin";
    ViewData["Description"] = "Frymëzim për Windows dhe Mac: krijo video me ajete dhe hadithe në kompjuterin tënd.";
    ViewData["Section"] = "shkarko";

            WriteLiteral("\n");
            WriteLiteral(@"
<div class=""sj-wrap sj-narrow"">
    <header class=""sj-page-head"">
        <h1>Shkarko Frymëzim</h1>
        <p>Krijo video me ajete dhe hadithe në kompjuterin tënd. Falas, pa llogari. Videot ruhen te ti.</p>
    </header>

    <section class=""sj-dl"">
        <h2><i class=""fa-brands fa-windows"" aria-hidden=""true""></i> Windows</h2>
        <p class=""sj-dl-req"">Windows 10 ose 11 (64-bit)</p>
");
#nullable restore
#line 20 "/Views/Site/Download.cshtml"
         await Section(Model.Windows, "Shkarko për Windows");

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        <ol>
            <li>Hape skedarin e shkarkuar.</li>
            <li>Nëse del “Windows protected your PC”, kliko <b>More info</b> dhe pastaj <b>Run anyway</b>.</li>
            <li>Frymëzim instalohet vetë dhe shfaqet në desktop.</li>
        </ol>
    </section>

    <section class=""sj-dl"">
        <h2><i class=""fa-brands fa-apple"" aria-hidden=""true""></i> Mac</h2>
        <p class=""sj-dl-req"">
            Zgjidhe sipas Mac-ut: te menyja Apple (lart majtas) → <b>About This Mac</b>. Nëse shkruan “Chip: Apple M…”, merr
            Apple Silicon. Nëse shkruan “Processor: Intel”, merr Intel.
        </p>
        <div class=""sj-dl-pair"">
            <div>
");
#nullable restore
#line 34 "/Views/Site/Download.cshtml"
                 await Section(Model.MacAppleSilicon, "Apple Silicon (M1–M4)");

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"sj-dl-req\">macOS 15 ose më i ri</p>\n            </div>\n            <div>\n");
#nullable restore
#line 37 "/Views/Site/Download.cshtml"
                 await Section(Model.MacIntel, "Mac me Intel");

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"sj-dl-req\">macOS 14 ose më i ri</p>\n            </div>\n        </div>\n        <ol>\n            <li>Hape skedarin e shkarkuar dhe tërhiqe <b>Cyredex</b> në dosjen <b>Applications</b>.</li>\n            <li>\n                Hape <b>Terminal</b>, ngjit këtë rresht dhe shtyp Enter (vetëm herën e parë):\n                <span class=\"sj-dl-cmd\">\n                    <code id=\"macCmd\">");
            Write("xattr -dr com.apple.quarantine /Applications/Cyredex.app");
            WriteLiteral("</code>\n                    <button type=\"button\" class=\"sj-btn sj-btn-ghost\" id=\"macCopy\">Kopjo</button>\n                </span>\n            </li>\n            <li>Hape <b>Cyredex</b> nga Applications. Aplikacioni hapet në shfletuesin tënd.</li>\n            <li>Mos e mbyll dritaren e vogël të Frymëzimit derisa të punosh.</li>\n        </ol>\n        <p class=\"sj-dl-req\">Hapi 2 duhet sepse aplikacioni nuk është i nënshkruar me llogari të paguar të Apple.</p>\n    </section>\n\n    <p class=\"sj-dl-req\">Interneti duhet për recitimet, përkthimet dhe sfondet e reja.</p>\n</div>\n\n");
            DefineSection("Scripts", async() => {
                WriteLiteral(@"
    <script>
        document.getElementById('macCopy').addEventListener('click', function () {
            var button = this;
            navigator.clipboard.writeText(document.getElementById('macCmd').textContent.trim())
                .then(function () { button.textContent = 'U kopjua'; });
        });
    </script>
");
            }
            );
            WriteLiteral("\n");
        }
        #pragma warning restore 1998
        async Task Section(SiteDownloadFile file, string label)
        {
            if (file.Url is null)
            {
                WriteLiteral("            <p class=\"sj-dl-soon\">");
                Write(label);
                WriteLiteral(": së shpejti</p>\n");
            }
            else
            {
                WriteLiteral("            <p class=\"sj-dl-action\">\n                <a class=\"sj-btn sj-btn-primary\"");
                BeginWriteAttribute("href", " href=\"", 3542, "\"", 3558, 1);
                WriteAttributeValue("", 3549, file.Url, 3549, 9, false);
                EndWriteAttribute();
                WriteLiteral(" download><i class=\"fa-solid fa-download\" aria-hidden=\"true\"></i>");
                Write(label);
                WriteLiteral("</a>\n                <small>");
                Write(Info(file));
                WriteLiteral("</small>\n            </p>\n");
            }
            await Task.CompletedTask;
        }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Cyredex.Web.ViewModels.SiteDownloadViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
