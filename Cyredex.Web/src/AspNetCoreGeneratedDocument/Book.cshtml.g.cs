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
    using Cyredex.Domain.Entities;

    #line default
    #line hidden
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Razor.TagHelpers;

    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Site/Book.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Site_Book : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Cyredex.Web.ViewModels.SiteDetailViewModel>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_QrShare", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_BookCard", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = default!;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer = default!;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
  
    var b = Model.Item;
    ViewData["Title"] = b.Title;
    ViewData["Description"] = b.Summary;
    ViewData["OgImage"] = b.CoverPath;
    ViewData["Section"] = "libra";
    var readUrl = "/libra/" + b.Slug + "/lexo";

            WriteLiteral("\n<div class=\"sj-wrap\">\n    <div class=\"sj-bookpage\">\n        <a");
            BeginWriteAttribute("href", " href=\"", 338, "\"", 353, 1);
#nullable restore
#line 15 "/Views/Site/Book.cshtml"
WriteAttributeValue("", 345, readUrl, 345, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Lexo librin\">\n            <div class=\"sj-cover\">\n");
#nullable restore
#line 18 "/Views/Site/Book.cshtml"
                 if (b.CoverPath != null)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <img");
            BeginWriteAttribute("src", " src=\"", 504, "\"", 522, 1);
#nullable restore
#line 20 "/Views/Site/Book.cshtml"
WriteAttributeValue("", 510, b.CoverPath, 510, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("alt", " alt=\"", 523, "\"", 556, 4);
            WriteAttributeValue("", 529, "Kopertina", 529, 9, true);
            WriteAttributeValue(" ", 538, "e", 539, 2, true);
            WriteAttributeValue(" ", 540, "librit", 541, 7, true);
#nullable restore
#line 20 "/Views/Site/Book.cshtml"
WriteAttributeValue(" ", 547, b.Title, 548, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\n");
#nullable restore
#line 21 "/Views/Site/Book.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"sj-cover-plain\"><strong>");
#nullable restore
#line 23 "/Views/Site/Book.cshtml"
                                                    Write(b.Title);

#line default
#line hidden
#nullable disable
            WriteLiteral("</strong><span>");
#nullable restore
#line 23 "/Views/Site/Book.cshtml"
                                                                 Write(b.Author);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span></div>\n");
#nullable restore
#line 24 "/Views/Site/Book.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\n        </a>\n        <div>\n            <h1>");
#nullable restore
#line 27 "/Views/Site/Book.cshtml"
           Write(b.Title);

#line default
#line hidden
#nullable disable
            WriteLiteral("</h1>\n");
#nullable restore
#line 28 "/Views/Site/Book.cshtml"
             if (b.Author != null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"sj-author\">");
#nullable restore
#line 30 "/Views/Site/Book.cshtml"
                                Write(b.Author);

#line default
#line hidden
#nullable disable
            WriteLiteral("</p>\n");
#nullable restore
#line 31 "/Views/Site/Book.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "/Views/Site/Book.cshtml"
             if (b.Summary != null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"sj-desc\">");
#nullable restore
#line 34 "/Views/Site/Book.cshtml"
                              Write(b.Summary);

#line default
#line hidden
#nullable disable
            WriteLiteral("</p>\n");
#nullable restore
#line 35 "/Views/Site/Book.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"sj-actions\">\n                <a class=\"sj-btn sj-btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 1135, "\"", 1150, 1);
#nullable restore
#line 37 "/Views/Site/Book.cshtml"
WriteAttributeValue("", 1142, readUrl, 1142, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" id=\"readBtn\"><i class=\"fa-solid fa-book-open\"></i>Lexo librin</a>\n");
#nullable restore
#line 38 "/Views/Site/Book.cshtml"
                 if (b.AllowDownload)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <a class=\"sj-btn sj-btn-ghost\"");
            BeginWriteAttribute("href", " href=\"", 1324, "\"", 1343, 1);
#nullable restore
#line 39 "/Views/Site/Book.cshtml"
WriteAttributeValue("", 1331, b.MediaPath, 1331, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" download><i class=\"fa-solid fa-download\"></i>Shkarko PDF</a>\n");
#nullable restore
#line 40 "/Views/Site/Book.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "4074dd0fa499c1abd88c8ead5437c53a5ca6f6de45c6147dbaf02ac64ddfb94a10525", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = 
#nullable restore
#line 42 "/Views/Site/Book.cshtml"
                      b

#line default
#line hidden
#nullable disable
            ;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n            </div>\n        </div>\n    </div>\n</div>\n\n");
#nullable restore
#line 49 "/Views/Site/Book.cshtml"
     if (Model.More.Count > 0)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("    <section class=\"sj-section\">\n        <div class=\"sj-wrap\">\n            <div class=\"sj-section-head\">\n                <h2>Libra të tjerë</h2>\n                <a class=\"sj-more\" href=\"/libra\">Biblioteka</a>\n            </div>\n            <div class=\"sj-shelf\">\n");
#nullable restore
#line 57 "/Views/Site/Book.cshtml"
                 foreach (var x in Model.More)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "4074dd0fa499c1abd88c8ead5437c53a5ca6f6de45c6147dbaf02ac64ddfb94a12942", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = 
#nullable restore
#line 59 "/Views/Site/Book.cshtml"
                      x

#line default
#line hidden
#nullable disable
            ;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n");
#nullable restore
#line 60 "/Views/Site/Book.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\n        </div>\n    </section>\n");
#nullable restore
#line 63 "/Views/Site/Book.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\n");
            DefineSection("Scripts", async() => {
                WriteLiteral(@"
<script>
// The reader remembers the last page per book; offer to continue from it.
try {
    var saved = parseInt(localStorage.getItem('cyredex-book-");
#nullable restore
#line 68 "/Views/Site/Book.cshtml"
                                                        Write(b.Slug);

#line default
#line hidden
#nullable disable
                WriteLiteral("') || \'0\', 10);\n    if (saved > 1) document.getElementById(\'readBtn\').innerHTML = \'<i class=\"fa-solid fa-book-open\"></i>Vazhdo nga faqja \' + saved;\n} catch (e) { }\n</script>\n");
            }
            );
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Cyredex.Web.ViewModels.SiteDetailViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
