#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.Localization;
    using global::Cyredex.Web;
    using global::Cyredex.Web.Controllers;
    using global::Cyredex.Web.ViewModels;
    #line default
    internal sealed partial class Views_Video_Review : ReviewEditorPage
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 2 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
 bool isHadith = Model.ContentType == Cyredex.Domain.Enums.ContentType.Hadith;
    ViewData["Title"] = isHadith ? "Kontrollo - Hadith" : $"Kontrollo - Sure {Model.SurahNumber}:{Model.AyahRange}";
    double autoTrimStart = Model.AutoTrimStartSec;
    double autoTrimEnd = Model.AutoTrimEndSec;
    bool hasAutoTrim = autoTrimStart > 0 || autoTrimEnd > 0;
    int? selBg = Model.BackgroundAssetId;
    int? selWm = Model.WatermarkAssetId;
    int? selEs = Model.EndScreenAssetId;
    int selPos = (int)Model.WatermarkPosition;

#line default
#line hidden
            WriteLiteral(@"
<div class=""review-page rp-simple mt-3 mt-lg-4"" id=""reviewPage"">

    <div class=""review-hero review-hero--studio"">
        <div>
            <span class=""step-pill step-pill-light"">
                <span class=""step-pill-num"">2</span>
                <span class=""step-pill-sep"">/2</span>
                <span class=""step-pill-label"">Personalizim &amp; sinkronim</span>
            </span>
            <h1 class=""mt-2"">Personalizo &amp; sinkronizo</h1>
            <p class=""mb-0"">
                Zgjidh sfondin, watermark-un dhe fontin, pastaj rregullo
                sinkronizimin e tekstit me zërin.
            </p>
            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed18628", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.Controller = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.Action = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            if (__Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.RouteValues == null)
            {
                throw new InvalidOperationException(InvalidTagHelperIndexerAssignment("asp-route-id", "Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper", "RouteValues"));
            }
            BeginWriteTagHelperAttribute();
#nullable restore
#line 24 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                         WriteLiteral(Model.RequestId);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.RouteValues["id"] = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("asp-route-id", __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.RouteValues["id"], global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
            <div class=""rp-mode-switch mt-2"" role=""group"" aria-label=""Pamja e faqes"">
                <button type=""button"" class=""rp-mode-btn is-on"" data-mode=""simple""
                        title=""Vetëm gjërat që ndryshohen më shpesh; pjesët shfaqen si listë kompakte"">
                    <i class=""fa-solid fa-bolt""></i> E thjeshtë
                </button>
                <button type=""button"" class=""rp-mode-btn"" data-mode=""full""
                        title=""Të gjitha cilësimet dhe pjesët të hapura"">
                    <i class=""fa-solid fa-sliders""></i> E plotë
                </button>
            </div>
        </div>
        <div class=""review-summary"">
");
#nullable restore
#line 35 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
             if (isHadith)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <span>Hadith</span>\n");
#nullable restore
#line 38 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <span>Sure ");
#nullable restore
#line 41 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                     Write(Model.SurahNumber);

#line default
#line hidden
#nullable disable
            WriteLiteral(" · Ajet ");
#nullable restore
#line 41 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                             Write(Model.AyahRange);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n");
#nullable restore
#line 42 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <strong id=\"chunkCountLabel\">");
#nullable restore
#line 43 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    Write(Model.PhraseTexts.Count);

#line default
#line hidden
#nullable disable
            WriteLiteral(" pjesë</strong>\n");
#nullable restore
#line 44 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
             if (Model.AudioSource == Cyredex.Domain.Enums.AudioSourceType.EveryAyah ||
                Model.AudioSource == Cyredex.Domain.Enums.AudioSourceType.UserUpload)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"reciter-edit-wrap mt-2\">\n                    <label class=\"review-side-label\">");
#nullable restore
#line 47 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                Write(isHadith ? "Emri i dijetarit" : "Emri recituesit / videos");

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\n                    <input type=\"text\" id=\"reciterNameInput\"\n                           class=\"reciter-name-input\"");
            BeginWriteAttribute("value", "\n                           value=\"", 3017, "\"", 3077, 1);
#nullable restore
#line 49 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 3052, Model.ReciterDisplayName, 3052, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\n                           maxlength=\"120\"");
            BeginWriteAttribute("placeholder", "\n                           placeholder=\"", 3121, "\"", 3227, 1);
#nullable restore
#line 50 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 3162, isHadith ? "Emri i dijetarit" : "Emri i recituesit ose videos", 3162, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\n                </div>\n");
#nullable restore
#line 52 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\n    </div>\n\n    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed25558", async() => {
                WriteReviewFormBody(isHadith);
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Action = (string)__tagHelperAttribute_11.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_11);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Method = (string)__tagHelperAttribute_12.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_12);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_13);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_14);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n\n");
            WriteLiteral(@"    <nav class=""rp-tabbar d-lg-none"" aria-label=""Vegla"">
        <button type=""button"" class=""rp-tab"" data-mtab=""sfond"">
            <i class=""fa-solid fa-film""></i><span>Sfond</span>
        </button>
        <button type=""button"" class=""rp-tab"" data-mtab=""pjeset"">
            <i class=""fa-solid fa-list-ul""></i><span>Pjesët</span>
        </button>
        <button type=""button"" class=""rp-tab"" data-mtab=""stil"">
            <i class=""fa-solid fa-wand-magic-sparkles""></i><span>Stil</span>
        </button>
        <button type=""button"" class=""rp-tab"" data-mtab=""prit"">
            <i class=""fa-solid fa-scissors""></i><span>Prit</span>
        </button>
        <button type=""button"" class=""rp-tab rp-tab--cta"" data-mtab=""gjenero"">
            <i class=""fa-solid fa-circle-check""></i><span>Gjenero</span>
        </button>
    </nav>
</div>

");
            WriteLiteral("<div class=\"offcanvas offcanvas-end rp-bg-offcanvas\" id=\"bgOffcanvas\" tabindex=\"-1\"\n     aria-labelledby=\"bgOffcanvasLabel\">\n    <div class=\"offcanvas-header rp-bg-offcanvas-hdr\">\n        <h5 class=\"offcanvas-title\" id=\"bgOffcanvasLabel\">\n            <i class=\"fa-solid fa-film me-2\" style=\"color:var(--gold)\"></i>Sfondi kryesor\n        </h5>\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed159839", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.Controller = (string)__tagHelperAttribute_6.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_6);
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.Action = (string)__tagHelperAttribute_7.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_7);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_15);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
        <button type=""button"" class=""btn-close btn-close-white"" data-bs-dismiss=""offcanvas""></button>
    </div>
    <div class=""offcanvas-body rp-bg-offcanvas-body"">
        <div class=""rp-oc-search"">
            <div class=""rp-oc-kind"" data-target=""bg"" role=""group"" aria-label=""Lloji i sfondit"">
                <button type=""button"" class=""rp-oc-kind-btn is-active"" data-kind=""videos"">
                    <i class=""fa-solid fa-film""></i><span>Video</span>
                </button>
                <button type=""button"" class=""rp-oc-kind-btn"" data-kind=""photos"">
                    <i class=""fa-regular fa-image""></i><span>Foto</span>
                </button>
            </div>
            <div class=""rp-oc-search__row"">
                <i class=""fa-solid fa-magnifying-glass rp-oc-search__ico""></i>
                <input type=""text"" class=""rp-oc-search__input"" id=""bgSearchInput""
                       placeholder=""p.sh. masjid, kaaba, nature...""
                       data-target=""bg"" data-results=""bgSearch");
            WriteLiteral(@"Results"" data-grid=""bgRow"" />
                <button type=""button"" class=""rp-oc-search__btn""
                        data-target=""bg"" data-results=""bgSearchResults"" data-grid=""bgRow"">Kërko</button>
            </div>
            <div class=""rp-oc-search__row rp-oc-search__row--link"">
                <i class=""fa-solid fa-link rp-oc-search__ico""></i>
                <input type=""text"" class=""rp-oc-search__input"" id=""bgLinkInput""
                       placeholder=""…ose ngjit linkun e Pexels: /video/… ose /photo/…"" />
                <button type=""button"" class=""rp-oc-search__btn rp-oc-search__linkbtn""
                        data-target=""bg"">Gjej</button>
            </div>
            <div class=""rp-oc-chips"" data-input=""bgSearchInput"" data-target=""bg"">
                <button type=""button"" class=""rp-oc-chip"" data-query=""mosque interior"">🕌 Xhami</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""kaaba mecca"">🕋 Qabeja</button>
                <button type=""button"" class=""rp-oc-chip"" ");
            WriteLiteral(@"data-query=""madinah mosque"">🌙 Medina</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""al aqsa jerusalem"">✨ Al-Aksa</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""quran islamic"">📖 Kuran</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""nature forest green"">🌿 Natyrë</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""night sky stars"">🌌 Qiell</button>
            </div>
            <div class=""rp-oc-search__status"" id=""bgSearchStatus""></div>
            <div class=""rp-oc-grid rp-oc-grid--search"" id=""bgSearchResults""></div>
        </div>
        <div class=""rp-oc-upload-row"">
            <button type=""button"" class=""btn btn-outline-light btn-sm rp-oc-upload-btn"" data-target=""bg"">
                <i class=""fa-solid fa-upload me-1""></i>Ngarko nga pajisja
            </button>
            <input type=""file"" class=""d-none rp-oc-upload-input"" id=""bgUploadInput"" data-target=""bg""
                   acce");
            WriteLiteral("pt=\"image/*,video/*,.jpg,.jpeg,.png,.webp,.bmp,.mp4,.mov,.mkv,.webm,.avi,.m4v,.3gp,.mpg,.wmv,.flv\" />\n        </div>\n        <div class=\"rp-oc-lib-label\"><i class=\"fa-solid fa-images me-1\"></i>Bibloteka jote</div>\n");
#nullable restore
#line 118 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
         var allTags = Model.BackgroundChoices.Where(b => !string.IsNullOrEmpty(b.Tag)).Select(b => b.Tag!).Distinct().Take(12).ToList();
        var anyFav  = Model.BackgroundChoices.Any(b => b.IsFavorite);
        if (allTags.Count > 0 || anyFav)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"rp-oc-chips rp-oc-tagfilter\" id=\"bgTagFilter\">\n                <button type=\"button\" class=\"rp-oc-chip is-active\" data-filter=\"\">Të gjitha</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-filter=\"__fav\">★ Favoritet</button>\n");
#nullable restore
#line 124 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                 foreach (var t in allTags)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <button type=\"button\" class=\"rp-oc-chip\" data-filter=\"");
#nullable restore
#line 125 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                                       Write(t);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">#");
#nullable restore
#line 125 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                                                    Write(t);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\n");
#nullable restore
#line 126 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\n");
#nullable restore
#line 128 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"rp-oc-grid\" id=\"bgRow\">\n");
#nullable restore
#line 130 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
             foreach (var bg in Model.BackgroundChoices)
            {
                bool isSel = bg.Id == selBg;

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\"");
            BeginWriteAttribute("class", "\n                        class=\"", 67898, "\"", 67971, 2);
            WriteAttributeValue("", 67930, "rp-oc-item", 67930, 10, true);
#nullable restore
#line 134 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue(" ", 67940, isSel ? "is-selected" : "", 67941, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\n                        data-rp=\"bg\" data-id=\"");
#nullable restore
#line 135 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                          Write(bg.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-name=\"");
#nullable restore
#line 135 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                          Write(bg.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"\n                        data-fav=\"");
#nullable restore
#line 136 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                             Write(bg.IsFavorite ? "1" : "0");

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-tag=\"");
#nullable restore
#line 136 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                                      Write(bg.Tag ?? "");

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("title", "\n                        title=\"", 68145, "\"", 68192, 1);
#nullable restore
#line 137 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 68177, bg.DisplayName, 68177, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n                    <span class=\"rp-oc-media\">\n");
#nullable restore
#line 139 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         if (bg.IsVideo)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <video");
            BeginWriteAttribute("src", " src=\"", 68343, "\"", 68361, 1);
#nullable restore
#line 140 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 68349, bg.VideoUrl, 68349, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" muted loop playsinline");
            BeginWriteAttribute("preload", "\n                                   preload=\"", 68385, "\"", 68461, 1);
#nullable restore
#line 141 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 68430, isSel ? "metadata" : "none", 68430, 31, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\n                                   ");
#nullable restore
#line 142 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                              Write(isSel ? Html.Raw("autoplay") : Html.Raw(""));

#line default
#line hidden
#nullable disable
            WriteLiteral("\n                                   class=\"rp-oc-vid\"></video>\n");
#nullable restore
#line 144 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <img");
            BeginWriteAttribute("src", " src=\"", 68721, "\"", 68739, 1);
#nullable restore
#line 146 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 68727, bg.VideoUrl, 68727, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("alt", " alt=\"", 68740, "\"", 68761, 1);
#nullable restore
#line 146 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 68746, bg.DisplayName, 68746, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\n");
#nullable restore
#line 147 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </span>\n                    <span");
            BeginWriteAttribute("class", " class=\"", 68845, "\"", 68895, 2);
            WriteAttributeValue("", 68853, "rp-oc-fav", 68853, 9, true);
#nullable restore
#line 149 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue(" ", 68862, bg.IsFavorite ? "is-fav" : "", 68863, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" role=\"button\" tabindex=\"0\"\n                          title=\"Shëno si të preferuar\">\n                        <i");
            BeginWriteAttribute("class", " class=\"", 69007, "\"", 69064, 3);
            WriteAttributeValue("", 69015, "fa-", 69015, 3, true);
#nullable restore
#line 151 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 69018, bg.IsFavorite ? "solid" : "regular", 69018, 38, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 69056, "fa-star", 69057, 8, true);
            EndWriteAttribute();
            WriteLiteral("></i>\n                    </span>\n                    <span class=\"rp-oc-check\"><i class=\"fa-solid fa-check\"></i></span>\n                    <span class=\"rp-oc-lbl\">");
#nullable restore
#line 154 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                       Write(bg.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n                </button>\n");
#nullable restore
#line 156 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }
            if (!Model.BackgroundChoices.Any())
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"rp-oc-emptynote\">Ende pa sfonde — kërko lart për të shkarkuar direkt.</p>\n");
#nullable restore
#line 159 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        </div>
    </div>
</div>

");
            WriteLiteral("<div class=\"offcanvas offcanvas-end rp-bg-offcanvas\" id=\"bg2Offcanvas\" tabindex=\"-1\"\n     aria-labelledby=\"bg2OffcanvasLabel\">\n    <div class=\"offcanvas-header rp-bg-offcanvas-hdr\">\n        <h5 class=\"offcanvas-title\" id=\"bg2OffcanvasLabel\">\n            <i class=\"fa-solid fa-film me-2\" style=\"color:var(--gold);opacity:.6\"></i>Sfondi i dytë\n            <small class=\"text-muted ms-2\" style=\"font-size:0.65rem;font-weight:400\">opsionale</small>\n        </h5>\n        <button type=\"button\" class=\"btn-close btn-close-white ms-auto\" data-bs-dismiss=\"offcanvas\"></button>\n    </div>\n    <div class=\"offcanvas-body rp-bg-offcanvas-body\">\n        <div class=\"rp-oc-search\">\n            <div class=\"rp-oc-kind\" data-target=\"bg2\" role=\"group\" aria-label=\"Lloji i sfondit\">\n                <button type=\"button\" class=\"rp-oc-kind-btn is-active\" data-kind=\"videos\">\n                    <i class=\"fa-solid fa-film\"></i><span>Video</span>\n                </button>\n                <button type=\"button\" class=\"rp-oc-kind-btn\" data-kind");
            WriteLiteral(@"=""photos"">
                    <i class=""fa-regular fa-image""></i><span>Foto</span>
                </button>
            </div>
            <div class=""rp-oc-search__row"">
                <i class=""fa-solid fa-magnifying-glass rp-oc-search__ico""></i>
                <input type=""text"" class=""rp-oc-search__input"" id=""bg2SearchInput""
                       placeholder=""p.sh. masjid, kaaba, nature...""
                       data-target=""bg2"" data-results=""bg2SearchResults"" data-grid=""bg2Row"" />
                <button type=""button"" class=""rp-oc-search__btn""
                        data-target=""bg2"" data-results=""bg2SearchResults"" data-grid=""bg2Row"">Kërko</button>
            </div>
            <div class=""rp-oc-search__row rp-oc-search__row--link"">
                <i class=""fa-solid fa-link rp-oc-search__ico""></i>
                <input type=""text"" class=""rp-oc-search__input"" id=""bg2LinkInput""
                       placeholder=""…ose ngjit linkun e Pexels: /video/… ose /photo/…"" />
                <button type=");
            WriteLiteral(@"""button"" class=""rp-oc-search__btn rp-oc-search__linkbtn""
                        data-target=""bg2"">Gjej</button>
            </div>
            <div class=""rp-oc-chips"" data-input=""bg2SearchInput"" data-target=""bg2"">
                <button type=""button"" class=""rp-oc-chip"" data-query=""mosque interior"">🕌 Xhami</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""kaaba mecca"">🕋 Qabeja</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""madinah mosque"">🌙 Medina</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""al aqsa jerusalem"">✨ Al-Aksa</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""quran islamic"">📖 Kuran</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""nature forest green"">🌿 Natyrë</button>
                <button type=""button"" class=""rp-oc-chip"" data-query=""night sky stars"">🌌 Qiell</button>
            </div>
            <div class=""rp-oc-search__status"" id=""bg2Searc");
            WriteLiteral(@"hStatus""></div>
            <div class=""rp-oc-grid rp-oc-grid--search"" id=""bg2SearchResults""></div>
        </div>
        <div class=""rp-oc-upload-row"">
            <button type=""button"" class=""btn btn-outline-light btn-sm rp-oc-upload-btn"" data-target=""bg2"">
                <i class=""fa-solid fa-upload me-1""></i>Ngarko nga pajisja
            </button>
            <input type=""file"" class=""d-none rp-oc-upload-input"" id=""bg2UploadInput"" data-target=""bg2""
                   accept=""image/*,video/*,.jpg,.jpeg,.png,.webp,.bmp,.mp4,.mov,.mkv,.webm,.avi,.m4v,.3gp,.mpg,.wmv,.flv"" />
        </div>
        <div class=""rp-oc-lib-label""><i class=""fa-solid fa-images me-1""></i>Bibloteka jote</div>
        <div class=""rp-oc-grid"" id=""bg2Row"">
            <button type=""button""");
            BeginWriteAttribute("class", "\n                    class=\"", 73388, "\"", 73485, 2);
            WriteAttributeValue("", 73416, "rp-oc-item", 73416, 10, true);
#nullable restore
#line 210 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue(" ", 73426, Model.Background2AssetId is null ? "is-selected" : "", 73427, 58, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@"
                    data-rp=""bg2"" data-id="""" data-name=""Asnjë"">
                <span class=""rp-oc-media rp-oc-none""><i class=""fa-solid fa-ban""></i></span>
                <span class=""rp-oc-check""><i class=""fa-solid fa-check""></i></span>
                <span class=""rp-oc-lbl"">Asnjë</span>
            </button>
");
#nullable restore
#line 215 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            foreach (var bg in Model.BackgroundChoices)
            {
                bool isSel = Model.Background2AssetId == bg.Id;

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\"");
            BeginWriteAttribute("class", "\n                        class=\"", 73974, "\"", 74048, 2);
            WriteAttributeValue("", 74006, "rp-oc-item", 74006, 10, true);
#nullable restore
#line 219 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue(" ", 74016, isSel ? "is-selected" : "", 74017, 31, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\n                        data-rp=\"bg2\" data-id=\"");
#nullable restore
#line 220 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                          Write(bg.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-name=\"");
#nullable restore
#line 220 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                          Write(bg.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("title", "\n                        title=\"", 74132, "\"", 74179, 1);
#nullable restore
#line 221 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 74164, bg.DisplayName, 74164, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n                    <span class=\"rp-oc-media\">\n");
#nullable restore
#line 223 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         if (bg.IsVideo)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <video");
            BeginWriteAttribute("src", " src=\"", 74330, "\"", 74348, 1);
#nullable restore
#line 224 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 74336, bg.VideoUrl, 74336, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" muted loop playsinline");
            BeginWriteAttribute("preload", "\n                                   preload=\"", 74372, "\"", 74449, 1);
#nullable restore
#line 225 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 74417, isSel ? "metadata" : "none", 74417, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\n                                   ");
#nullable restore
#line 226 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                              Write(isSel ? Html.Raw("autoplay") : Html.Raw(""));

#line default
#line hidden
#nullable disable
            WriteLiteral("\n                                   class=\"rp-oc-vid\"></video>\n");
#nullable restore
#line 228 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <img");
            BeginWriteAttribute("src", " src=\"", 74710, "\"", 74728, 1);
#nullable restore
#line 230 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 74716, bg.VideoUrl, 74716, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("alt", " alt=\"", 74729, "\"", 74750, 1);
#nullable restore
#line 230 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 74735, bg.DisplayName, 74735, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" loading=\"lazy\" />\n");
#nullable restore
#line 231 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </span>\n                    <span class=\"rp-oc-check\"><i class=\"fa-solid fa-check\"></i></span>\n                    <span class=\"rp-oc-lbl\">");
#nullable restore
#line 233 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                       Write(bg.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n                </button>\n");
#nullable restore
#line 235 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\n    </div>\n</div>\n\n");
            WriteLiteral("<div class=\"offcanvas offcanvas-end rp-bg-offcanvas\" id=\"wmOffcanvas\" tabindex=\"-1\">\n    <div class=\"offcanvas-header rp-bg-offcanvas-hdr\">\n        <h5 class=\"offcanvas-title\">\n            <i class=\"fa-solid fa-copyright me-2\" style=\"color:var(--gold)\"></i>Watermark\n        </h5>\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed185598", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.Controller = (string)__tagHelperAttribute_16.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_16);
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.Action = (string)__tagHelperAttribute_17.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_17);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_15);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
        <button type=""button"" class=""btn-close btn-close-white"" data-bs-dismiss=""offcanvas""></button>
    </div>
    <div class=""offcanvas-body rp-bg-offcanvas-body"">
        <div class=""rp-oc-grid"" id=""wmRow"">
            <button type=""button""");
            BeginWriteAttribute("class", " class=\"", 75778, "\"", 75849, 3);
            WriteAttributeValue("", 75786, "rp-oc-item", 75786, 10, true);
            WriteAttributeValue(" ", 75796, "rp-oc-item--wm", 75797, 15, true);
#nullable restore
#line 271 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue(" ", 75811, selWm is null ? "is-selected" : "", 75812, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\n                    data-rp=\"wm\" data-id=\"\" data-name=\"Asnjë\" data-url=\"\">\n                <span class=\"rp-oc-media rp-oc-none\"><i class=\"fa-solid fa-ban\"></i></span>\n                <span class=\"rp-oc-check\"><i class=\"fa-solid fa-check\"></i></span>\n                <span class=\"rp-oc-lbl\">Asnjë</span>\n            </button>\n");
#nullable restore
#line 276 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            foreach (var wm in Model.WatermarkChoices)
            {
                bool isSel = selWm == wm.Id;

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\"");
            BeginWriteAttribute("class", " class=\"", 76330, "\"", 76396, 3);
            WriteAttributeValue("", 76338, "rp-oc-item", 76338, 10, true);
            WriteAttributeValue(" ", 76348, "rp-oc-item--wm", 76349, 15, true);
#nullable restore
#line 280 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue(" ", 76363, isSel ? "is-selected" : "", 76364, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("\n                        data-rp=\"wm\" data-id=\"");
#nullable restore
#line 281 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                          Write(wm.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-name=\"");
#nullable restore
#line 281 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                          Write(wm.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-url=\"");
#nullable restore
#line 281 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                                                    Write(wm.ImageUrl);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("title", "\n                        title=\"", 76503, "\"", 76550, 1);
#nullable restore
#line 282 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 76535, wm.DisplayName, 76535, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n                    <span class=\"rp-oc-media rp-oc-media--wm\"><img");
            BeginWriteAttribute("src", " src=\"", 76619, "\"", 76637, 1);
#nullable restore
#line 282 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 76625, wm.ImageUrl, 76625, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("alt", " alt=\"", 76638, "\"", 76659, 1);
#nullable restore
#line 282 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 76644, wm.DisplayName, 76644, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" /></span>
                    <span");
            BeginWriteAttribute("class", " class=\"", 76696, "\"", 76759, 3);
            WriteAttributeValue("", 76704, "rp-oc-fav", 76704, 9, true);
            WriteAttributeValue(" ", 76713, "rp-wm-default", 76714, 14, true);
#nullable restore
#line 283 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue(" ", 76727, wm.IsDefault ? "is-fav" : "", 76728, 31, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" role=""button"" tabindex=""0""
                          title=""Bëje default — aplikohet vetiu në çdo video të re (me pozicionin aktual)"">
                        <i");
            BeginWriteAttribute("class", " class=\"", 76922, "\"", 76982, 3);
            WriteAttributeValue("", 76930, "fa-", 76930, 3, true);
#nullable restore
#line 285 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 76933, wm.IsDefault ? "solid" : "regular", 76933, 37, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 76970, "fa-bookmark", 76971, 12, true);
            EndWriteAttribute();
            WriteLiteral(@"></i>
                    </span>
                    <span class=""rp-oc-check""><i class=""fa-solid fa-check""></i></span>
                    <span class=""rp-oc-lbl"">");
#nullable restore
#line 288 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                       Write(wm.DisplayName);

#line default
#line hidden
#nullable disable
#nullable restore
#line 288 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                                         Write(wm.IsDefault ? " · default" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n                </button>\n");
#nullable restore
#line 290 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }
            if (!Model.WatermarkChoices.Any())
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"rp-oc-emptynote\">Ende pa watermark — ngarko një PNG te Cilësimet.</p>\n");
#nullable restore
#line 293 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        </div>
    </div>
</div>

");
            WriteLiteral("<div class=\"offcanvas offcanvas-end rp-bg-offcanvas\" id=\"styleOffcanvas\" tabindex=\"-1\">\n    <div class=\"offcanvas-header rp-bg-offcanvas-hdr\">\n        <h5 class=\"offcanvas-title\">\n            <i class=\"fa-solid fa-wand-magic-sparkles me-2\" style=\"color:var(--gold)\"></i>Stili i tekstit\n        </h5>\n        <button type=\"button\" class=\"btn-close btn-close-white ms-auto\" data-bs-dismiss=\"offcanvas\"></button>\n    </div>\n    <div class=\"offcanvas-body rp-bg-offcanvas-body\">\n        <div class=\"preset-cards-row\" id=\"presetCardsRow\"></div>\n\n");
            WriteLiteral(@"        <div class=""preset-custom-panel mt-3"">
            <div class=""rp-oc-lib-label""><i class=""fa-solid fa-font me-1""></i>Fonti arab</div>
            <div class=""row g-2 mt-1"">
                <div class=""col-12"">
                    <select name=""ArabicFontFamily"" class=""form-select form-select-sm"" id=""rpArabicFontFamily"" form=""reviewForm"">
");
#nullable restore
#line 327 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         var arabicFonts = new[]
                        {
                            ("UthmanicHafs", "KFGQPC Uthmanic Script HAFS"),
                            ("UthmanTN", "KFGQPC Uthman Taha Naskh (Hadith)"),
                            ("Amiri", "Amiri"),
                            ("Scheherazade", "Scheherazade (Naskh tradicional)"),
                            ("ArefRuqaa", "Aref Ruqaa"),
                            ("Rakkas", "Rakkas"),
                            ("Akatab", "Akatab"),
                            ("NotoKufiArabic", "Noto Kufi Arabic"),
                            ("NotoNaskhArabic", "Noto Naskh Arabic"),
                            ("ReemKufi", "Reem Kufi"),
                            ("Lateef", "Lateef"),
                            ("Vibes", "Vibes")
                        };

#line default
#line hidden
#nullable disable
#nullable restore
#line 348 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                           foreach (var f in arabicFonts)
                        {
                            if (f.Item1 == Model.ArabicFontFamily)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed196044", async() => {
#nullable restore
#line 350 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(f.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 350 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(f.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 351 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed198407", async() => {
#nullable restore
#line 353 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(f.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 353 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(f.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 354 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </select>\n                </div>\n            </div>\n        </div>\n\n");
            WriteLiteral("        <div class=\"preset-custom-panel mt-3\">\n            <div class=\"rp-oc-lib-label\"><i class=\"fa-solid fa-arrows-left-right me-1\"></i>Hapësira mes fjalëve</div>\n            <div class=\"row g-2 mt-1\">\n                <div class=\"col-12\">\n                    <select name=\"ArabicWordSpacing\" class=\"form-select form-select-sm\" id=\"rpArabicWordSpacing\" form=\"reviewForm\">\n");
#nullable restore
#line 371 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                        var wordSpacingOptions = new[]
                        {
                            ("Normal", "Normale"),
                            ("Tight", "E ngushtë"),
                            ("Tighter", "Shumë e ngushtë")
                        };

#line default
#line hidden
#nullable disable
#nullable restore
#line 378 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         foreach (var w in wordSpacingOptions)
                        {
                            if (w.Item1 == Model.ArabicWordSpacing)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed201414", async() => {
#nullable restore
#line 380 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(w.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 380 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(w.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 381 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed203777", async() => {
#nullable restore
#line 383 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(w.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 383 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(w.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 384 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </select>\n                </div>\n            </div>\n        </div>\n\n        <div class=\"preset-custom-panel mt-3\" id=\"customStylePanel\" style=\"display:none\">\n            <div class=\"rp-oc-lib-label\"><i class=\"fa-solid fa-palette me-1\"></i>Personalizo</div>\n            <div class=\"row g-2 mt-1\">\n                <div class=\"col-12\">\n                    <label class=\"form-label fw-semibold rp-oc-flabel\" for=\"rpFontFamily\">Fonti</label>\n                    <select name=\"FontFamily\" class=\"form-select form-select-sm\" id=\"rpFontFamily\" form=\"reviewForm\">\n");
#nullable restore
#line 400 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         var fonts = new[] {
                            ("Poppins", "Poppins"),
                            ("Montserrat", "Montserrat Bold"),
                            ("BebasNeue", "Bebas Neue"),
                            ("Anton", "Anton"),
                            ("Oswald", "Oswald Bold"),
                            ("Lora", "Lora"),
                            ("Manrope", "Manrope"),
                            ("PlusJakartaSans", "Plus Jakarta Sans")
                        };

#line default
#line hidden
#nullable disable
#nullable restore
#line 410 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         foreach (var f in fonts)
                        {
                            if (f.Item1 == Model.FontFamily)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed207082", async() => {
#nullable restore
#line 412 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(f.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 412 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(f.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 413 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed209445", async() => {
#nullable restore
#line 415 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(f.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 415 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(f.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 416 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </select>\n                </div>\n                <div class=\"col-12\">\n                    <label class=\"form-label fw-semibold rp-oc-flabel\" for=\"rpTextBackdrop\">Background teksti</label>\n                    <select name=\"TextBackdrop\" class=\"form-select form-select-sm\" id=\"rpTextBackdrop\" form=\"reviewForm\">\n");
#nullable restore
#line 421 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         var backdrops = new[]
                        {
                            ("None",        "Pa background"),
                            ("Glass",       "Glass panel"),
                            ("Black",       "Zi i butë"),
                            ("DimBlack",    "Zi transparent"),
                            ("White",       "Bardhë i butë"),
                            ("DimWhite",    "Bardhë transparent"),
                            ("DimGreen",    "Gjelbër transparent"),
                            ("Vignette",    "Vignette"),
                            ("BottomWhite", "Gradient bardhë (poshtë)"),
                            ("BottomBlack", "Gradient zi (poshtë)"),
                        };

#line default
#line hidden
#nullable disable
#nullable restore
#line 436 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         foreach (var b in backdrops)
                        {
                            if (b.Item1 == Model.TextBackdrop)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed212462", async() => {
#nullable restore
#line 438 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(b.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 438 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(b.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 439 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed214827", async() => {
#nullable restore
#line 441 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(b.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 441 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(b.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 442 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </select>\n                </div>\n                <div");
            BeginWriteAttribute("class", " class=\"", 82871, "\"", 82913, 2);
            WriteAttributeValue("", 82879, "col-12", 82879, 6, true);
#nullable restore
#line 444 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue(" ", 82885, isHadith ? "d-none" : "", 82886, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n                    <label class=\"form-label fw-semibold rp-oc-flabel\" for=\"rpReferenceStyle\">Stili referencës</label>\n                    <select name=\"ReferenceStyle\" class=\"form-select form-select-sm\" id=\"rpReferenceStyle\" form=\"reviewForm\">\n");
#nullable restore
#line 447 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         var refStyles = new[]
                        {
                            ("Gold", "Gold"),
                            ("White", "Bardhë"),
                            ("Pill", "Pill / Badge")
                        };

#line default
#line hidden
#nullable disable
#nullable restore
#line 453 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                         foreach (var rs in refStyles)
                        {
                            if (rs.Item1 == Model.ReferenceStyle)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed218075", async() => {
#nullable restore
#line 455 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(rs.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 455 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(rs.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 456 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed220440", async() => {
#nullable restore
#line 458 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
Write(rs.Item1);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 458 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                                    WriteLiteral(rs.Item1);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(" ");
#nullable restore
#line 459 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                            }
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    </select>
                </div>
                <div class=""col-6"">
                    <label class=""form-label fw-semibold rp-oc-flabel"" for=""rpArabicColorHex"">Arabisht</label>
                    <div class=""input-group input-group-sm"">
                        <input name=""ArabicFontColor"" type=""color"" class=""form-control form-control-color""
                               form=""reviewForm""
                               style=""max-width:42px"" id=""rpArabicColor""");
            BeginWriteAttribute("value", " value=\"", 84080, "\"", 84110, 1);
#nullable restore
#line 467 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 84088, Model.ArabicFontColor, 84088, 22, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\n                        <input type=\"text\" id=\"rpArabicColorHex\" class=\"form-control\"");
            BeginWriteAttribute("value", "\n                               value=\"", 84200, "\"", 84261, 1);
#nullable restore
#line 468 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 84239, Model.ArabicFontColor, 84239, 22, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" maxlength=""7"" placeholder=""#FFFFFF"" />
                    </div>
                </div>
                <div class=""col-6"">
                    <label class=""form-label fw-semibold rp-oc-flabel"" for=""rpFontColorHex"">Shqip</label>
                    <div class=""input-group input-group-sm"">
                        <input name=""FontColor"" type=""color"" class=""form-control form-control-color""
                               form=""reviewForm""
                               style=""max-width:42px"" id=""rpFontColor""");
            BeginWriteAttribute("value", " value=\"", 84775, "\"", 84799, 1);
#nullable restore
#line 476 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 84783, Model.FontColor, 84783, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\n                        <input type=\"text\" id=\"rpFontColorHex\" class=\"form-control\"");
            BeginWriteAttribute("value", "\n                               value=\"", 84887, "\"", 84942, 1);
#nullable restore
#line 477 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 84926, Model.FontColor, 84926, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" maxlength=""7"" placeholder=""#FFFFFF"" />
                    </div>
                </div>
            </div>
        </div>
    </div>
</div>

");
            WriteLiteral("<div class=\"modal fade\" id=\"presetModal\" tabindex=\"-1\" aria-labelledby=\"presetModalLabel\" aria-hidden=\"true\">\n    <div class=\"modal-dialog modal-sm\">\n        <div class=\"modal-content\">\n            <div class=\"modal-header py-2 px-3 border-0\">\n                <h6 class=\"modal-title fw-semibold\" id=\"presetModalLabel\">Preset i ri</h6>\n                <button type=\"button\" class=\"btn-close btn-sm\" data-bs-dismiss=\"modal\"></button>\n            </div>\n            <div class=\"modal-body px-3 pt-0 pb-2\">\n                <div class=\"d-flex justify-content-center mb-3\">\n                    <div class=\"preset-card-preview\" id=\"pmPreview\">\n                        <div class=\"pc-backdrop-band\" id=\"pmPrevBd\" style=\"display:none\"></div>\n                        <div class=\"pc-arabic\" id=\"pmPrevAr\"></div>\n                        <div class=\"pc-divider\"></div>\n                        <div class=\"pc-albanian\" id=\"pmPrevAl\"></div>\n                        <div class=\"pc-ref\" id=\"pmPrevRs\"></div>\n                    </div>\n      ");
            WriteLiteral(@"          </div>
                <div class=""mb-2"">
                    <label class=""form-label small fw-semibold mb-1"">Emri</label>
                    <input type=""text"" id=""pmName"" class=""form-control form-control-sm"" maxlength=""24"" placeholder=""p.sh. Stili im…"" />
                </div>
                <div class=""mb-2"">
                    <label class=""form-label small fw-semibold mb-1"">Fonti</label>
                    <select id=""pmFont"" class=""form-select form-select-sm"">
                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed227215", async() => {
                WriteLiteral("Poppins");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_18.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_18);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed228425", async() => {
                WriteLiteral("Montserrat Bold");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_19.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_19);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed229643", async() => {
                WriteLiteral("Bebas Neue");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_20.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_20);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed230856", async() => {
                WriteLiteral("Anton");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_21.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_21);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed232064", async() => {
                WriteLiteral("Oswald Bold");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed233278", async() => {
                WriteLiteral("Lora");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_23.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_23);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed234485", async() => {
                WriteLiteral("Manrope");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_24.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_24);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed235695", async() => {
                WriteLiteral("Plus Jakarta Sans");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_25.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_25);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                    </select>
                </div>
                <div class=""row g-2 mb-2"">
                    <div class=""col-6"">
                        <label class=""form-label small fw-semibold mb-1"">Arabisht</label>
                        <input type=""color"" id=""pmAr"" class=""form-control form-control-color w-100"" value=""#FFFFFF"" />
                    </div>
                    <div class=""col-6"">
                        <label class=""form-label small fw-semibold mb-1"">Shqip</label>
                        <input type=""color"" id=""pmAl"" class=""form-control form-control-color w-100"" value=""#C8C4BB"" />
                    </div>
                </div>
                <div class=""mb-2"">
                    <label class=""form-label small fw-semibold mb-1"">Background teksti</label>
                    <select id=""pmBd"" class=""form-select form-select-sm"">
                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed237821", async() => {
                WriteLiteral("Pa background");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_26.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_26);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed239037", async() => {
                WriteLiteral("Glass panel");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_27.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_27);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed240251", async() => {
                WriteLiteral("Zi i butë");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_28.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_28);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed241463", async() => {
                WriteLiteral("Zi transparent");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_29.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_29);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed242680", async() => {
                WriteLiteral("Bardhë i butë");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_30.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_30);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed243896", async() => {
                WriteLiteral("Bardhë transparent");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_31.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_31);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed245117", async() => {
                WriteLiteral("Gjelbër transparent");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_32.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_32);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed246339", async() => {
                WriteLiteral("Vignette");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_33.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_33);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed247550", async() => {
                WriteLiteral("Gradient bardhë (poshtë)");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_34.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_34);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed248777", async() => {
                WriteLiteral("Gradient zi (poshtë)");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_35.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_35);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                    </select>
                </div>
                <div class=""mb-0"">
                    <label class=""form-label small fw-semibold mb-1"">Referenca (Sure · Ajet)</label>
                    <select id=""pmRs"" class=""form-select form-select-sm"">
                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed250271", async() => {
                WriteLiteral("Qosh (bardhë)");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_36.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_36);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed251478", async() => {
                WriteLiteral("Qendër (zi)");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_30.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_30);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed252687", async() => {
                WriteLiteral("Poshtë (bardhë)");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_37.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_37);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                    </select>
                </div>
            </div>
            <div class=""modal-footer py-2 px-3 border-0"">
                <button type=""button"" class=""btn btn-outline-danger btn-sm me-auto d-none"" id=""pmDelete"">
                    <i class=""fa-solid fa-trash-can me-1""></i>Fshi
                </button>
                <button type=""button"" class=""btn btn-outline-secondary btn-sm"" data-bs-dismiss=""modal"">Anulo</button>
                <button type=""button"" class=""btn btn-warning btn-sm"" id=""pmSave"">
                    <i class=""fa-solid fa-floppy-disk me-1""></i>Ruaj
                </button>
            </div>
        </div>
    </div>
</div>

");
            WriteLiteral("<div id=\"genToast\" class=\"gen-toast d-none\" role=\"status\">\n    <span class=\"spinner-border spinner-border-sm\" id=\"genToastSpin\"></span>\n    <i class=\"fa-solid fa-triangle-exclamation d-none\" id=\"genToastErrIcon\"></i>\n    <span id=\"genToastText\">Duke gjeneruar…</span>\n</div>\n\n<div class=\"modal fade\" id=\"genResultModal\" tabindex=\"-1\" aria-hidden=\"true\">\n    <div class=\"modal-dialog modal-dialog-centered modal-dialog-scrollable\" style=\"max-width:540px\">\n        <div class=\"modal-content\">\n            <div class=\"modal-header py-2\">\n                <h6 class=\"modal-title fw-semibold\" id=\"genResultTitle\">\n                    <i class=\"fa-solid fa-circle-check me-1\" style=\"color:var(--gold)\"></i>Video u gjenerua\n                </h6>\n                <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\" aria-label=\"Mbyll\"></button>\n            </div>\n            <div class=\"modal-body p-2 text-center\">\n                <video id=\"genResultVideo\" controls playsinline preload=\"metadata\"\n                      ");
            WriteLiteral(" style=\"width:auto;height:auto;max-width:100%;max-height:80vh;border-radius:10px;background:#000;display:block;margin:0 auto\"></video>\n");
#nullable restore
#line 770 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                 if (Model.HasYouTubeConnected)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <div class=""mt-2 px-1 d-none"" id=""ytPublishBox"">
                        <input type=""text"" id=""ytTitle"" class=""form-control form-control-sm mb-1""
                               maxlength=""100"" placeholder=""Titulli i YouTube"" />
                        <textarea id=""ytDesc"" class=""form-control form-control-sm"" rows=""2""
                                  maxlength=""4500"" placeholder=""Përshkrimi""></textarea>
                        <div class=""small mt-1"" id=""ytPublishStatus""></div>
                    </div>
");
#nullable restore
#line 779 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            </div>
            <div class=""modal-footer py-2 flex-wrap gap-1"">
                <a id=""genResultDownload"" class=""btn btn-warning btn-sm d-inline-flex align-items-center"" download>
                    <i class=""fa-solid fa-download me-1""></i>Shkarko
                </a>
");
#nullable restore
#line 786 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                 if (Model.HasYouTubeConnected)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <button type=""button"" class=""btn btn-danger btn-sm d-inline-flex align-items-center d-none"" id=""ytPublishBtn"">
                        <i class=""fa-brands fa-youtube me-1""></i>Publiko
                        <span class=""spinner-border spinner-border-sm ms-2 d-none"" id=""ytPublishSpin""></span>
                    </button>
");
#nullable restore
#line 792 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                <button type=""button"" class=""btn btn-outline-secondary btn-sm"" data-bs-dismiss=""modal"">
                    <i class=""fa-solid fa-pen me-1""></i>Vazhdo editimin
                </button>
            </div>
        </div>
    </div>
</div>

<template id=""chunkCardTemplate"">
    <article class=""chunk-card"">
        <header class=""chunk-card-head"">
            <div class=""chunk-card-title"">
                <span class=""chunk-color-dot""></span>
                <span class=""chunk-index""></span>
            </div>
            <div class=""chunk-summary"">
                <span class=""chunk-sum-time""></span>
                <span class=""chunk-sum-text""></span>
                <i class=""fa-solid fa-pen chunk-sum-edit"" title=""Kliko për ta hapur""></i>
            </div>
            <div class=""chunk-timing"">
                <label>Ajet
                    <input type=""number"" class=""chunk-ayah form-control form-control-sm"" min=""1"" step=""1"" />
                </label>
                <label>Fillimi (s)
    ");
            WriteLiteral(@"                <input type=""number"" class=""chunk-start form-control form-control-sm"" min=""0"" step=""0.01"" />
                </label>
                <label>Kohëzgjatja (s)
                    <input type=""number"" class=""chunk-duration form-control form-control-sm"" min=""0.2"" step=""0.01"" />
                </label>
            </div>
        </header>
        <div class=""chunk-card-body"">
            <label class=""chunk-label"">Teksti arab</label>
            <textarea class=""chunk-arabic form-control"" dir=""rtl"" rows=""2""></textarea>
            <label class=""chunk-label"">Perkthimi shqip</label>
            <textarea class=""chunk-albanian form-control"" rows=""2""></textarea>
        </div>
        <footer class=""chunk-card-actions"">
            <button type=""button"" class=""chunk-btn chunk-play d-inline-flex align-items-center""><i class=""fa-solid fa-play me-1""></i>Luaj</button>
            <button type=""button"" class=""chunk-btn chunk-mark-start d-inline-flex align-items-center""
                    title=""Vendos fil");
            WriteLiteral(@"limin e kësaj pjese te pozicioni aktual i kursorit në waveform""><i class=""fa-solid fa-arrow-right-to-bracket me-1""></i>Fillimi këtu</button>
            <button type=""button"" class=""chunk-btn chunk-mark-end d-inline-flex align-items-center""
                    title=""Vendos fundin e kësaj pjese te pozicioni aktual i kursorit në waveform""><i class=""fa-solid fa-arrow-left-to-bracket me-1""></i>Fundi këtu</button>
            <button type=""button"" class=""chunk-btn chunk-split d-inline-flex align-items-center""
                    title=""Ndaje në dy pjesë (te kursori nëse është brenda, ndryshe në mes)""><i class=""fa-solid fa-scissors me-1""></i>Ndaj</button>
");
#nullable restore
#line 860 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
             if (isHadith)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                <button type=""button"" class=""chunk-btn chunk-autosplit d-inline-flex align-items-center""
                        title=""Ndaje këtë tekst të gjatë në disa pjesë vetë, sipas pikësimit (pikë, presje, etj.) — përkthimi shqip shpërndahet përafërsisht sipas gjatësisë së çdo pjese. Pastaj përdor Auto-sync për kohët e sakta."">
                    <i class=""fa-solid fa-wand-magic-sparkles me-1""></i>Ndaj sipas pikësimit
                </button>
");
#nullable restore
#line 864 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            <button type=""button"" class=""chunk-btn chunk-merge d-inline-flex align-items-center""><i class=""fa-solid fa-compress me-1""></i>Bashko</button>
            <button type=""button"" class=""chunk-btn chunk-delete text-danger d-inline-flex align-items-center""><i class=""fa-solid fa-trash me-1""></i>Fshij</button>
        </footer>
    </article>
</template>

");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "0b73315261838bbb50d48d2fea29be3620e682dd420e1f5a0d01298a6eca92ed262136", async() => {
#nullable restore
#line 868 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
 for (int _e = 0; _e < Model.PhraseTexts.Count; _e++)
    {
        var _txt  = Model.PhraseTexts[_e];
        var _span = Model.PhraseSpans.Count > _e ? Model.PhraseSpans[_e] : null;

#line default
#line hidden
#nullable disable
                WriteLiteral("    <div class=\"eff-row\" data-idx=\"");
#nullable restore
#line 871 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                           Write(_e);

#line default
#line hidden
#nullable disable
                WriteLiteral("\"\r\n         data-start=\"");
#nullable restore
#line 872 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
                 Write((_span?.Start ?? 0).ToString());

#line default
#line hidden
#nullable disable
                WriteLiteral("\"\r\n         data-end=\"");
#nullable restore
#line 873 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
               Write((_span?.End ?? 0).ToString());

#line default
#line hidden
#nullable disable
                WriteLiteral("\"");
                BeginWriteAttribute("data-txt", "\r\n         data-txt=\"", 49353, "\"", 49456, 1);
#nullable restore
#line 874 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
WriteAttributeValue("", 49375, Model.IsAlbanianOnly ? _txt.AlbanianText : _txt.ArabicText ?? _txt.AlbanianText, 49375, 81, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n        <i class=\"fa-solid fa-play\"></i>\r\n        <span class=\"eff-row-txt\"></span>\r\n        <span class=\"eff-row-time\">--</span>\r\n    </div>\r\n");
#nullable restore
#line 879 "/Users/talrofen/src/talrofen/Cyredex-v2/Cyredex.Web/Views/Video/Review.cshtml"
    }

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_38);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_39.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_39);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n\n");
            DefineSection("Scripts", async() => {
                await WriteScriptsSectionAsync(isHadith, autoTrimStart, autoTrimEnd);
            }
            );
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
