#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Linq;

    internal sealed partial class Views_Video_Studio : ReviewEditorPage
    {
        [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2111", Justification = "Encodings don't have dynamic dependencies.")]
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            Layout = "_StudioLayout";

            var isHadith = Model.ContentType == Cyredex.Domain.Enums.ContentType.Hadith;
            ViewData["Title"] = isHadith ? "Kontrollo - Hadith" : $"Kontrollo - Sure {Model.SurahNumber}:{Model.AyahRange}";
            var autoTrimStart = Model.AutoTrimStartSec;
            var autoTrimEnd = Model.AutoTrimEndSec;
            var hasAuto = autoTrimStart > 0 || autoTrimEnd > 0;

            var selBg = Model.BackgroundAssetId;
            var selWm = Model.WatermarkAssetId;
            var selEs = Model.EndScreenAssetId;
            var selPos = (int)Model.WatermarkPosition;

            WriteLiteral("\n");
            WriteLiteral("<div class=\"review-page mt-3 mt-lg-4 studio-shell-inner\">\n\n");
            WriteLiteral("    <header class=\"studio-topbar\">\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a4018046", async() => {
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
                throw new global::System.InvalidOperationException(InvalidTagHelperIndexerAssignment("asp-route-id", "Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper", "RouteValues"));
            }
            BeginWriteTagHelperAttribute();
            WriteLiteral(Model.RequestId);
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
            WriteLiteral("\n        <div class=\"studio-topbar-title\">\n            <i class=\"fa-solid fa-film\"></i>\n            <span>Frymëzim Studio</span>\n            <span class=\"studio-topbar-badge\">");
            Write(isHadith ? "Hadith" : $"Sure {Model.SurahNumber} · {Model.AyahRange}");
            WriteLiteral("</span>\n        </div>\n        <button type=\"button\" class=\"studio-theme-toggle\" id=\"studioThemeToggle\" title=\"Ndrysho mes modalitetit të bardhë dhe atij të errët\">\n            <i class=\"fa-solid fa-moon\"></i>\n            <i class=\"fa-solid fa-sun\"></i>\n        </button>\n    </header>\n\n    <nav class=\"studio-rail\" aria-label=\"Panelet e studios\">\n        <button type=\"button\" class=\"studio-rail-btn is-active\" data-studio-panel=\"text\" title=\"Tekst &amp; Sinkronizimi\">\n            <i class=\"fa-solid fa-align-left\"></i>\n            <span>Tekst</span>\n        </button>\n        <button type=\"button\" class=\"studio-rail-btn\" data-studio-panel=\"personalize\" title=\"Personalizimi\">\n            <i class=\"fa-solid fa-palette\"></i>\n            <span>Stil</span>\n        </button>\n    </nav>\n\n    <div class=\"review-hero review-hero--studio\">\n        <div>\n            <span class=\"step-pill step-pill-light\">\n                <span class=\"step-pill-num\">2</span>\n                <span class=\"step-pill-sep\">/2</span>\n            ");
            WriteLiteral("    <span class=\"step-pill-label\">Personalizim &amp; sinkronim</span>\n            </span>\n            <h1 class=\"mt-2\">Personalizo &amp; sinkronizo</h1>\n            <p class=\"mb-0\">\n                Zgjidh sfondin, watermark-un dhe fontin, pastaj rregullo\n                sinkronizimin e tekstit me zërin.\n            </p>\n        </div>\n        <div class=\"review-summary\">\n");
            if (isHadith)
            {
                WriteLiteral("                <span>Hadith</span>\n");
            }
            else
            {
                WriteLiteral("                <span>Sure ");
                Write(Model.SurahNumber);
                WriteLiteral(" · Ajet ");
                Write(Model.AyahRange);
                WriteLiteral("</span>\n");
            }
            WriteLiteral("            <strong id=\"chunkCountLabel\">");
            Write(Model.PhraseTexts.Count);
            WriteLiteral(" pjesë</strong>\n");
            if (Model.AudioSource is Cyredex.Domain.Enums.AudioSourceType.YouTube or Cyredex.Domain.Enums.AudioSourceType.UserUpload)
            {
                WriteLiteral("                <div class=\"reciter-edit-wrap mt-2\">\n                    <label class=\"review-side-label\">");
                Write(isHadith ? "Emri i dijetarit" : "Emri recituesit / videos");
                WriteLiteral("</label>\n                    <input type=\"text\" id=\"reciterNameInput\"\n                           class=\"reciter-name-input\"");
                BeginWriteAttribute("value", "\n                           value=\"", 3515, "\"", 3575, 1);
                WriteAttributeValue("", 3550, Model.ReciterDisplayName, 3550, 25, false);
                EndWriteAttribute();
                WriteLiteral("\n                           maxlength=\"120\"");
                BeginWriteAttribute("placeholder", "\n                           placeholder=\"", 3619, "\"", 3725, 1);
                WriteAttributeValue("", 3660, isHadith ? "Emri i dijetarit" : "Emri i recituesit ose videos", 3660, 65, false);
                EndWriteAttribute();
                WriteLiteral(" />\n                </div>\n");
            }
            WriteLiteral("        </div>\n    </div>\n\n    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a4026207", async() => {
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
            WriteLiteral("    <nav class=\"rp-tabbar d-lg-none\" aria-label=\"Vegla\">\n        <button type=\"button\" class=\"rp-tab\" data-mtab=\"sfond\">\n            <i class=\"fa-solid fa-film\"></i><span>Sfond</span>\n        </button>\n        <button type=\"button\" class=\"rp-tab\" data-mtab=\"pjeset\">\n            <i class=\"fa-solid fa-list-ul\"></i><span>Pjesët</span>\n        </button>\n        <button type=\"button\" class=\"rp-tab\" data-mtab=\"stil\">\n            <i class=\"fa-solid fa-wand-magic-sparkles\"></i><span>Stil</span>\n        </button>\n        <button type=\"button\" class=\"rp-tab\" data-mtab=\"prit\">\n            <i class=\"fa-solid fa-scissors\"></i><span>Prit</span>\n        </button>\n        <button type=\"button\" class=\"rp-tab rp-tab--cta\" data-mtab=\"gjenero\">\n            <i class=\"fa-solid fa-circle-check\"></i><span>Gjenero</span>\n        </button>\n    </nav>\n</div>\n\n");
            WriteLiteral("<div class=\"offcanvas offcanvas-end rp-bg-offcanvas\" id=\"bgOffcanvas\" tabindex=\"-1\"\n     aria-labelledby=\"bgOffcanvasLabel\">\n    <div class=\"offcanvas-header rp-bg-offcanvas-hdr\">\n        <h5 class=\"offcanvas-title\" id=\"bgOffcanvasLabel\">\n            <i class=\"fa-solid fa-film me-2\" style=\"color:var(--gold)\"></i>Sfondi kryesor\n        </h5>\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40156021", async() => {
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
            WriteLiteral("\n        <button type=\"button\" class=\"btn-close btn-close-white\" data-bs-dismiss=\"offcanvas\"></button>\n    </div>\n    <div class=\"offcanvas-body rp-bg-offcanvas-body\">\n        <div class=\"rp-oc-search\">\n            <div class=\"rp-oc-kind\" data-target=\"bg\" role=\"group\" aria-label=\"Lloji i sfondit\">\n                <button type=\"button\" class=\"rp-oc-kind-btn is-active\" data-kind=\"videos\">\n                    <i class=\"fa-solid fa-film\"></i><span>Video</span>\n                </button>\n                <button type=\"button\" class=\"rp-oc-kind-btn\" data-kind=\"photos\">\n                    <i class=\"fa-regular fa-image\"></i><span>Foto</span>\n                </button>\n            </div>\n            <div class=\"rp-oc-search__row\">\n                <i class=\"fa-solid fa-magnifying-glass rp-oc-search__ico\"></i>\n                <input type=\"text\" class=\"rp-oc-search__input\" id=\"bgSearchInput\"\n                       placeholder=\"p.sh. masjid, kaaba, nature...\"\n                       data-target=\"bg\" data-results=\"bgSearchRes");
            WriteLiteral("ults\" data-grid=\"bgRow\" />\n                <button type=\"button\" class=\"rp-oc-search__btn\"\n                        data-target=\"bg\" data-results=\"bgSearchResults\" data-grid=\"bgRow\">Kërko</button>\n            </div>\n            <div class=\"rp-oc-search__row rp-oc-search__row--link\">\n                <i class=\"fa-solid fa-link rp-oc-search__ico\"></i>\n                <input type=\"text\" class=\"rp-oc-search__input\" id=\"bgLinkInput\"\n                       placeholder=\"…ose ngjit linkun e Pexels: /video/… ose /photo/…\" />\n                <button type=\"button\" class=\"rp-oc-search__btn rp-oc-search__linkbtn\"\n                        data-target=\"bg\">Gjej</button>\n            </div>\n            <div class=\"rp-oc-chips\" data-input=\"bgSearchInput\" data-target=\"bg\">\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"mosque interior\">🕌 Xhami</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"kaaba mecca\">🕋 Qabeja</button>\n                <button type=\"button\" class=\"rp-oc-chip\" ");
            WriteLiteral("data-query=\"madinah mosque\">🌙 Medina</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"al aqsa jerusalem\">✨ Al-Aksa</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"quran islamic\">📖 Kuran</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"nature forest green\">🌿 Natyrë</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"night sky stars\">🌌 Qiell</button>\n            </div>\n            <div class=\"rp-oc-search__status\" id=\"bgSearchStatus\"></div>\n            <div class=\"rp-oc-grid rp-oc-grid--search\" id=\"bgSearchResults\"></div>\n        </div>\n        <div class=\"rp-oc-upload-row\">\n            <button type=\"button\" class=\"btn btn-outline-light btn-sm rp-oc-upload-btn\" data-target=\"bg\">\n                <i class=\"fa-solid fa-upload me-1\"></i>Ngarko nga pajisja\n            </button>\n            <input type=\"file\" class=\"d-none rp-oc-upload-input\" id=\"bgUploadInput\" data-target=\"bg\"\n                   acce");
            WriteLiteral("pt=\"image/*,video/*,.jpg,.jpeg,.png,.webp,.bmp,.mp4,.mov,.mkv,.webm,.avi,.m4v,.3gp,.mpg,.wmv,.flv\" />\n        </div>\n        <div class=\"rp-oc-lib-label\"><i class=\"fa-solid fa-images me-1\"></i>Bibloteka jote</div>\n");

            var bgTags = Model.BackgroundChoices
                .Where(b => !string.IsNullOrEmpty(b.Tag))
                .Select(b => b.Tag!)
                .Distinct()
                .Take(12)
                .ToList();

            if (bgTags.Count > 0 || Model.BackgroundChoices.Any(b => b.IsFavorite))
            {
                WriteLiteral("            <div class=\"rp-oc-chips rp-oc-tagfilter\" id=\"bgTagFilter\">\n                <button type=\"button\" class=\"rp-oc-chip is-active\" data-filter=\"\">Të gjitha</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-filter=\"__fav\">★ Favoritet</button>\n");
                foreach (var t in bgTags)
                {
                    WriteLiteral("                    <button type=\"button\" class=\"rp-oc-chip\" data-filter=\"");
                    Write(t);
                    WriteLiteral("\">#");
                    Write(t);
                    WriteLiteral("</button>\n");
                }
                WriteLiteral("            </div>\n");
            }
            WriteLiteral("        <div class=\"rp-oc-grid\" id=\"bgRow\">\n");
            foreach (var bg in Model.BackgroundChoices)
            {
                var sel = bg.Id == selBg;
                WriteLiteral("                <button type=\"button\"");
                BeginWriteAttribute("class", "\n                        class=\"", 64720, "\"", 64793, 2);
                WriteAttributeValue("", 64752, "rp-oc-item", 64752, 10, true);
                WriteAttributeValue(" ", 64762, sel ? "is-selected" : "", 64763, 30, false);
                EndWriteAttribute();
                WriteLiteral("\n                        data-rp=\"bg\" data-id=\"");
                Write(bg.Id);
                WriteLiteral("\" data-name=\"");
                Write(bg.DisplayName);
                WriteLiteral("\"\n                        data-fav=\"");
                Write(bg.IsFavorite ? "1" : "0");
                WriteLiteral("\" data-tag=\"");
                Write(bg.Tag ?? "");
                WriteLiteral("\"");
                BeginWriteAttribute("title", "\n                        title=\"", 64967, "\"", 65014, 1);
                WriteAttributeValue("", 64999, bg.DisplayName, 64999, 15, false);
                EndWriteAttribute();
                WriteLiteral(">\n                    <span class=\"rp-oc-media\">\n");
                if (bg.IsVideo)
                {
                    WriteLiteral("                            <video");
                    BeginWriteAttribute("src", " src=\"", 65165, "\"", 65183, 1);
                    WriteAttributeValue("", 65171, bg.VideoUrl, 65171, 12, false);
                    EndWriteAttribute();
                    WriteLiteral(" muted loop playsinline");
                    BeginWriteAttribute("preload", "\n                                   preload=\"", 65207, "\"", 65283, 1);
                    WriteAttributeValue("", 65252, sel ? "metadata" : "none", 65252, 31, false);
                    EndWriteAttribute();
                    WriteLiteral("\n                                   ");
                    Write(sel ? Html.Raw("autoplay") : Html.Raw(""));
                    WriteLiteral("\n                                   class=\"rp-oc-vid\"></video>\n");
                }
                else
                {
                    WriteLiteral("                            <img");
                    BeginWriteAttribute("src", " src=\"", 65543, "\"", 65561, 1);
                    WriteAttributeValue("", 65549, bg.VideoUrl, 65549, 12, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("alt", " alt=\"", 65562, "\"", 65583, 1);
                    WriteAttributeValue("", 65568, bg.DisplayName, 65568, 15, false);
                    EndWriteAttribute();
                    WriteLiteral(" />\n");
                }
                WriteLiteral("                    </span>\n                    <span");
                BeginWriteAttribute("class", " class=\"", 65667, "\"", 65717, 2);
                WriteAttributeValue("", 65675, "rp-oc-fav", 65675, 9, true);
                WriteAttributeValue(" ", 65684, bg.IsFavorite ? "is-fav" : "", 65685, 32, false);
                EndWriteAttribute();
                WriteLiteral(" role=\"button\" tabindex=\"0\"\n                          title=\"Shëno si të preferuar\">\n                        <i");
                BeginWriteAttribute("class", " class=\"", 65829, "\"", 65886, 3);
                WriteAttributeValue("", 65837, "fa-", 65837, 3, true);
                WriteAttributeValue("", 65840, bg.IsFavorite ? "solid" : "regular", 65840, 38, false);
                WriteAttributeValue(" ", 65878, "fa-star", 65879, 8, true);
                EndWriteAttribute();
                WriteLiteral("></i>\n                    </span>\n                    <span class=\"rp-oc-check\"><i class=\"fa-solid fa-check\"></i></span>\n                    <span class=\"rp-oc-lbl\">");
                Write(bg.DisplayName);
                WriteLiteral("</span>\n                </button>\n");
            }
            if (!Model.BackgroundChoices.Any())
            {
                WriteLiteral("                <p class=\"rp-oc-emptynote\">Ende pa sfonde — kërko lart për të shkarkuar direkt.</p>\n");
            }
            WriteLiteral("        </div>\n    </div>\n</div>\n\n");
            WriteLiteral("<div class=\"offcanvas offcanvas-end rp-bg-offcanvas\" id=\"bg2Offcanvas\" tabindex=\"-1\"\n     aria-labelledby=\"bg2OffcanvasLabel\">\n    <div class=\"offcanvas-header rp-bg-offcanvas-hdr\">\n        <h5 class=\"offcanvas-title\" id=\"bg2OffcanvasLabel\">\n            <i class=\"fa-solid fa-film me-2\" style=\"color:var(--gold);opacity:.6\"></i>Sfondi i dytë\n            <small class=\"text-muted ms-2\" style=\"font-size:0.65rem;font-weight:400\">opsionale</small>\n        </h5>\n        <button type=\"button\" class=\"btn-close btn-close-white ms-auto\" data-bs-dismiss=\"offcanvas\"></button>\n    </div>\n    <div class=\"offcanvas-body rp-bg-offcanvas-body\">\n        <div class=\"rp-oc-search\">\n            <div class=\"rp-oc-kind\" data-target=\"bg2\" role=\"group\" aria-label=\"Lloji i sfondit\">\n                <button type=\"button\" class=\"rp-oc-kind-btn is-active\" data-kind=\"videos\">\n                    <i class=\"fa-solid fa-film\"></i><span>Video</span>\n                </button>\n                <button type=\"button\" class=\"rp-oc-kind-btn\" data-kind");
            WriteLiteral("=\"photos\">\n                    <i class=\"fa-regular fa-image\"></i><span>Foto</span>\n                </button>\n            </div>\n            <div class=\"rp-oc-search__row\">\n                <i class=\"fa-solid fa-magnifying-glass rp-oc-search__ico\"></i>\n                <input type=\"text\" class=\"rp-oc-search__input\" id=\"bg2SearchInput\"\n                       placeholder=\"p.sh. masjid, kaaba, nature...\"\n                       data-target=\"bg2\" data-results=\"bg2SearchResults\" data-grid=\"bg2Row\" />\n                <button type=\"button\" class=\"rp-oc-search__btn\"\n                        data-target=\"bg2\" data-results=\"bg2SearchResults\" data-grid=\"bg2Row\">Kërko</button>\n            </div>\n            <div class=\"rp-oc-search__row rp-oc-search__row--link\">\n                <i class=\"fa-solid fa-link rp-oc-search__ico\"></i>\n                <input type=\"text\" class=\"rp-oc-search__input\" id=\"bg2LinkInput\"\n                       placeholder=\"…ose ngjit linkun e Pexels: /video/… ose /photo/…\" />\n                <button type=");
            WriteLiteral("\"button\" class=\"rp-oc-search__btn rp-oc-search__linkbtn\"\n                        data-target=\"bg2\">Gjej</button>\n            </div>\n            <div class=\"rp-oc-chips\" data-input=\"bg2SearchInput\" data-target=\"bg2\">\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"mosque interior\">🕌 Xhami</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"kaaba mecca\">🕋 Qabeja</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"madinah mosque\">🌙 Medina</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"al aqsa jerusalem\">✨ Al-Aksa</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"quran islamic\">📖 Kuran</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"nature forest green\">🌿 Natyrë</button>\n                <button type=\"button\" class=\"rp-oc-chip\" data-query=\"night sky stars\">🌌 Qiell</button>\n            </div>\n            <div class=\"rp-oc-search__status\" id=\"bg2Searc");
            WriteLiteral("hStatus\"></div>\n            <div class=\"rp-oc-grid rp-oc-grid--search\" id=\"bg2SearchResults\"></div>\n        </div>\n        <div class=\"rp-oc-upload-row\">\n            <button type=\"button\" class=\"btn btn-outline-light btn-sm rp-oc-upload-btn\" data-target=\"bg2\">\n                <i class=\"fa-solid fa-upload me-1\"></i>Ngarko nga pajisja\n            </button>\n            <input type=\"file\" class=\"d-none rp-oc-upload-input\" id=\"bg2UploadInput\" data-target=\"bg2\"\n                   accept=\"image/*,video/*,.jpg,.jpeg,.png,.webp,.bmp,.mp4,.mov,.mkv,.webm,.avi,.m4v,.3gp,.mpg,.wmv,.flv\" />\n        </div>\n        <div class=\"rp-oc-lib-label\"><i class=\"fa-solid fa-images me-1\"></i>Bibloteka jote</div>\n        <div class=\"rp-oc-grid\" id=\"bg2Row\">\n            <button type=\"button\"");
            BeginWriteAttribute("class", "\n                    class=\"", 70210, "\"", 70307, 2);
            WriteAttributeValue("", 70238, "rp-oc-item", 70238, 10, true);
            WriteAttributeValue(" ", 70248, Model.Background2AssetId == null ? "is-selected" : "", 70249, 58, false);
            EndWriteAttribute();
            WriteLiteral("\n                    data-rp=\"bg2\" data-id=\"\" data-name=\"Asnjë\">\n                <span class=\"rp-oc-media rp-oc-none\"><i class=\"fa-solid fa-ban\"></i></span>\n                <span class=\"rp-oc-check\"><i class=\"fa-solid fa-check\"></i></span>\n                <span class=\"rp-oc-lbl\">Asnjë</span>\n            </button>\n");
            foreach (var bg in Model.BackgroundChoices)
            {
                var sel = Model.Background2AssetId == bg.Id;
                WriteLiteral("                <button type=\"button\"");
                BeginWriteAttribute("class", "\n                        class=\"", 70796, "\"", 70870, 2);
                WriteAttributeValue("", 70828, "rp-oc-item", 70828, 10, true);
                WriteAttributeValue(" ", 70838, sel ? "is-selected" : "", 70839, 31, false);
                EndWriteAttribute();
                WriteLiteral("\n                        data-rp=\"bg2\" data-id=\"");
                Write(bg.Id);
                WriteLiteral("\" data-name=\"");
                Write(bg.DisplayName);
                WriteLiteral("\"");
                BeginWriteAttribute("title", "\n                        title=\"", 70954, "\"", 71001, 1);
                WriteAttributeValue("", 70986, bg.DisplayName, 70986, 15, false);
                EndWriteAttribute();
                WriteLiteral(">\n                    <span class=\"rp-oc-media\">\n");
                if (bg.IsVideo)
                {
                    WriteLiteral("                            <video");
                    BeginWriteAttribute("src", " src=\"", 71152, "\"", 71170, 1);
                    WriteAttributeValue("", 71158, bg.VideoUrl, 71158, 12, false);
                    EndWriteAttribute();
                    WriteLiteral(" muted loop playsinline");
                    BeginWriteAttribute("preload", "\n                                   preload=\"", 71194, "\"", 71271, 1);
                    WriteAttributeValue("", 71239, sel ? "metadata" : "none", 71239, 32, false);
                    EndWriteAttribute();
                    WriteLiteral("\n                                   ");
                    Write(sel ? Html.Raw("autoplay") : Html.Raw(""));
                    WriteLiteral("\n                                   class=\"rp-oc-vid\"></video>\n");
                }
                else
                {
                    WriteLiteral("                            <img");
                    BeginWriteAttribute("src", " src=\"", 71532, "\"", 71550, 1);
                    WriteAttributeValue("", 71538, bg.VideoUrl, 71538, 12, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("alt", " alt=\"", 71551, "\"", 71572, 1);
                    WriteAttributeValue("", 71557, bg.DisplayName, 71557, 15, false);
                    EndWriteAttribute();
                    WriteLiteral(" loading=\"lazy\" />\n");
                }
                WriteLiteral("                    </span>\n                    <span class=\"rp-oc-check\"><i class=\"fa-solid fa-check\"></i></span>\n                    <span class=\"rp-oc-lbl\">");
                Write(bg.DisplayName);
                WriteLiteral("</span>\n                </button>\n");
            }
            WriteLiteral("        </div>\n    </div>\n</div>\n\n");
            WriteLiteral("<div class=\"offcanvas offcanvas-end rp-bg-offcanvas\" id=\"wmOffcanvas\" tabindex=\"-1\">\n    <div class=\"offcanvas-header rp-bg-offcanvas-hdr\">\n        <h5 class=\"offcanvas-title\">\n            <i class=\"fa-solid fa-copyright me-2\" style=\"color:var(--gold)\"></i>Watermark\n        </h5>\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40181744", async() => {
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
            WriteLiteral("\n        <button type=\"button\" class=\"btn-close btn-close-white\" data-bs-dismiss=\"offcanvas\"></button>\n    </div>\n    <div class=\"offcanvas-body rp-bg-offcanvas-body\">\n        <div class=\"rp-oc-grid\" id=\"wmRow\">\n            <button type=\"button\"");
            BeginWriteAttribute("class", " class=\"", 72600, "\"", 72671, 3);
            WriteAttributeValue("", 72608, "rp-oc-item", 72608, 10, true);
            WriteAttributeValue(" ", 72618, "rp-oc-item--wm", 72619, 15, true);
            WriteAttributeValue(" ", 72633, selWm is null ? "is-selected" : "", 72634, 37, false);
            EndWriteAttribute();
            WriteLiteral("\n                    data-rp=\"wm\" data-id=\"\" data-name=\"Asnjë\" data-url=\"\">\n                <span class=\"rp-oc-media rp-oc-none\"><i class=\"fa-solid fa-ban\"></i></span>\n                <span class=\"rp-oc-check\"><i class=\"fa-solid fa-check\"></i></span>\n                <span class=\"rp-oc-lbl\">Asnjë</span>\n            </button>\n");
            foreach (var wm in Model.WatermarkChoices)
            {
                var sel = selWm == wm.Id;
                WriteLiteral("                <button type=\"button\"");
                BeginWriteAttribute("class", " class=\"", 73152, "\"", 73218, 3);
                WriteAttributeValue("", 73160, "rp-oc-item", 73160, 10, true);
                WriteAttributeValue(" ", 73170, "rp-oc-item--wm", 73171, 15, true);
                WriteAttributeValue(" ", 73185, sel ? "is-selected" : "", 73186, 32, false);
                EndWriteAttribute();
                WriteLiteral("\n                        data-rp=\"wm\" data-id=\"");
                Write(wm.Id);
                WriteLiteral("\" data-name=\"");
                Write(wm.DisplayName);
                WriteLiteral("\" data-url=\"");
                Write(wm.ImageUrl);
                WriteLiteral("\"");
                BeginWriteAttribute("title", "\n                        title=\"", 73325, "\"", 73372, 1);
                WriteAttributeValue("", 73357, wm.DisplayName, 73357, 15, false);
                EndWriteAttribute();
                WriteLiteral(">\n                    <span class=\"rp-oc-media rp-oc-media--wm\"><img");
                BeginWriteAttribute("src", " src=\"", 73441, "\"", 73459, 1);
                WriteAttributeValue("", 73447, wm.ImageUrl, 73447, 12, false);
                EndWriteAttribute();
                BeginWriteAttribute("alt", " alt=\"", 73460, "\"", 73481, 1);
                WriteAttributeValue("", 73466, wm.DisplayName, 73466, 15, false);
                EndWriteAttribute();
                WriteLiteral(" /></span>\n                    <span");
                BeginWriteAttribute("class", " class=\"", 73518, "\"", 73581, 3);
                WriteAttributeValue("", 73526, "rp-oc-fav", 73526, 9, true);
                WriteAttributeValue(" ", 73535, "rp-wm-default", 73536, 14, true);
                WriteAttributeValue(" ", 73549, wm.IsDefault ? "is-fav" : "", 73550, 31, false);
                EndWriteAttribute();
                WriteLiteral(" role=\"button\" tabindex=\"0\"\n                          title=\"Bëje default — aplikohet vetiu në çdo video të re (me pozicionin aktual)\">\n                        <i");
                BeginWriteAttribute("class", " class=\"", 73744, "\"", 73804, 3);
                WriteAttributeValue("", 73752, "fa-", 73752, 3, true);
                WriteAttributeValue("", 73755, wm.IsDefault ? "solid" : "regular", 73755, 37, false);
                WriteAttributeValue(" ", 73792, "fa-bookmark", 73793, 12, true);
                EndWriteAttribute();
                WriteLiteral("></i>\n                    </span>\n                    <span class=\"rp-oc-check\"><i class=\"fa-solid fa-check\"></i></span>\n                    <span class=\"rp-oc-lbl\">");
                Write(wm.DisplayName);
                Write(wm.IsDefault ? " · default" : "");
                WriteLiteral("</span>\n                </button>\n");
            }
            if (!Model.WatermarkChoices.Any())
            {
                WriteLiteral("                <p class=\"rp-oc-emptynote\">Ende pa watermark — ngarko një PNG te Cilësimet.</p>\n");
            }
            WriteLiteral("        </div>\n    </div>\n</div>\n\n");
            WriteLiteral("<div class=\"offcanvas offcanvas-end rp-bg-offcanvas\" id=\"styleOffcanvas\" tabindex=\"-1\">\n    <div class=\"offcanvas-header rp-bg-offcanvas-hdr\">\n        <h5 class=\"offcanvas-title\">\n            <i class=\"fa-solid fa-wand-magic-sparkles me-2\" style=\"color:var(--gold)\"></i>Stili i tekstit\n        </h5>\n        <button type=\"button\" class=\"btn-close btn-close-white ms-auto\" data-bs-dismiss=\"offcanvas\"></button>\n    </div>\n    <div class=\"offcanvas-body rp-bg-offcanvas-body\">\n        <div class=\"preset-cards-row\" id=\"presetCardsRow\"></div>\n\n");
            WriteLiteral("        <div class=\"preset-custom-panel mt-3\">\n            <div class=\"rp-oc-lib-label\"><i class=\"fa-solid fa-font me-1\"></i>Fonti arab</div>\n            <div class=\"row g-2 mt-1\">\n                <div class=\"col-12\">\n                    <select name=\"ArabicFontFamily\" class=\"form-select form-select-sm\" id=\"rpArabicFontFamily\" form=\"reviewForm\">\n");
            foreach (var f in new[] {
                ("UthmanicHafs", "KFGQPC Uthmanic Script HAFS"),
                ("UthmanTN",     "KFGQPC Uthman Taha Naskh (Hadith)"),
                ("Amiri",        "Amiri"),
                ("Scheherazade", "Scheherazade (Naskh tradicional)"),
                ("ArefRuqaa",    "Aref Ruqaa"),
                ("Rakkas",       "Rakkas"),
                ("Akatab",       "Akatab"),
                ("NotoKufiArabic", "Noto Kufi Arabic"),
                ("NotoNaskhArabic", "Noto Naskh Arabic"),
                ("ReemKufi",     "Reem Kufi"),
                ("Lateef",       "Lateef"),
                ("Vibes",        "Vibes")
            })
            {
                if (f.Item1 == Model.ArabicFontFamily)
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40192190", async() => {
                        Write(f.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(f.Item1);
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
                }
                else
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40194553", async() => {
                        Write(f.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(f.Item1);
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
                }
            }
            WriteLiteral("                    </select>\n                </div>\n            </div>\n        </div>\n\n");
            WriteLiteral("        <div class=\"preset-custom-panel mt-3\">\n            <div class=\"rp-oc-lib-label\"><i class=\"fa-solid fa-arrows-left-right me-1\"></i>Hapësira mes fjalëve</div>\n            <div class=\"row g-2 mt-1\">\n                <div class=\"col-12\">\n                    <select name=\"ArabicWordSpacing\" class=\"form-select form-select-sm\" id=\"rpArabicWordSpacing\" form=\"reviewForm\">\n");
            foreach (var s in new[] {
                ("Normal", "Normale"),
                ("Tight", "E ngushtë"),
                ("Tighter", "Shumë e ngushtë")
            })
            {
                if (s.Item1 == Model.ArabicWordSpacing)
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40197560", async() => {
                        Write(s.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(s.Item1);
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
                }
                else
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40199923", async() => {
                        Write(s.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(s.Item1);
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
                }
            }
            WriteLiteral("                    </select>\n                </div>\n            </div>\n        </div>\n\n        <div class=\"preset-custom-panel mt-3\" id=\"customStylePanel\" style=\"display:none\">\n            <div class=\"rp-oc-lib-label\"><i class=\"fa-solid fa-palette me-1\"></i>Personalizo</div>\n            <div class=\"row g-2 mt-1\">\n                <div class=\"col-12\">\n                    <label class=\"form-label fw-semibold rp-oc-flabel\" for=\"rpFontFamily\">Fonti</label>\n                    <select name=\"FontFamily\" class=\"form-select form-select-sm\" id=\"rpFontFamily\" form=\"reviewForm\">\n");
            foreach (var f in new[] {
                ("Poppins", "Poppins"),
                ("Montserrat", "Montserrat Bold"),
                ("BebasNeue", "Bebas Neue"),
                ("Anton", "Anton"),
                ("Oswald", "Oswald Bold"),
                ("Lora", "Lora"),
                ("Manrope", "Manrope"),
                ("PlusJakartaSans", "Plus Jakarta Sans")
            })
            {
                if (f.Item1 == Model.FontFamily)
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40203228", async() => {
                        Write(f.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(f.Item1);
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
                }
                else
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40205591", async() => {
                        Write(f.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(f.Item1);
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
                }
            }
            WriteLiteral("                    </select>\n                </div>\n                <div class=\"col-12\">\n                    <label class=\"form-label fw-semibold rp-oc-flabel\" for=\"rpTextBackdrop\">Background teksti</label>\n                    <select name=\"TextBackdrop\" class=\"form-select form-select-sm\" id=\"rpTextBackdrop\" form=\"reviewForm\">\n");
            foreach (var bd in new[] {
                ("None", "Pa background"),
                ("Glass", "Glass panel"),
                ("Black", "Zi i butë"),
                ("DimBlack", "Zi transparent"),
                ("White", "Bardhë i butë"),
                ("DimWhite", "Bardhë transparent"),
                ("DimGreen", "Gjelbër transparent"),
                ("Vignette", "Vignette"),
                ("BottomWhite", "Gradient bardhë (poshtë)"),
                ("BottomBlack", "Gradient zi (poshtë)")
            })
            {
                if (bd.Item1 == Model.TextBackdrop)
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40208608", async() => {
                        Write(bd.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(bd.Item1);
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
                }
                else
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40210973", async() => {
                        Write(bd.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(bd.Item1);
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
                }
            }
            WriteLiteral("                    </select>\n                </div>\n                <div");
            BeginWriteAttribute("class", " class=\"", 79693, "\"", 79735, 2);
            WriteAttributeValue("", 79701, "col-12", 79701, 6, true);
            WriteAttributeValue(" ", 79707, isHadith ? "d-none" : "", 79708, 27, false);
            EndWriteAttribute();
            WriteLiteral(">\n                    <label class=\"form-label fw-semibold rp-oc-flabel\" for=\"rpReferenceStyle\">Stili referencës</label>\n                    <select name=\"ReferenceStyle\" class=\"form-select form-select-sm\" id=\"rpReferenceStyle\" form=\"reviewForm\">\n");
            foreach (var rs in new[] {
                ("Gold", "Gold"),
                ("White", "Bardhë"),
                ("Pill", "Pill / Badge")
            })
            {
                if (rs.Item1 == Model.ReferenceStyle)
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40214221", async() => {
                        Write(rs.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(rs.Item1);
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
                }
                else
                {
                    WriteLiteral(" ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40216586", async() => {
                        Write(rs.Item2);
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                    BeginWriteTagHelperAttribute();
                    WriteLiteral(rs.Item1);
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
                }
            }
            WriteLiteral("                    </select>\n                </div>\n                <div class=\"col-6\">\n                    <label class=\"form-label fw-semibold rp-oc-flabel\" for=\"rpArabicColorHex\">Arabisht</label>\n                    <div class=\"input-group input-group-sm\">\n                        <input name=\"ArabicFontColor\" type=\"color\" class=\"form-control form-control-color\"\n                               form=\"reviewForm\"\n                               style=\"max-width:42px\" id=\"rpArabicColor\"");
            BeginWriteAttribute("value", " value=\"", 80902, "\"", 80932, 1);
            WriteAttributeValue("", 80910, Model.ArabicFontColor, 80910, 22, false);
            EndWriteAttribute();
            WriteLiteral(" />\n                        <input type=\"text\" id=\"rpArabicColorHex\" class=\"form-control\"");
            BeginWriteAttribute("value", "\n                               value=\"", 81022, "\"", 81083, 1);
            WriteAttributeValue("", 81061, Model.ArabicFontColor, 81061, 22, false);
            EndWriteAttribute();
            WriteLiteral(" maxlength=\"7\" placeholder=\"#FFFFFF\" />\n                    </div>\n                </div>\n                <div class=\"col-6\">\n                    <label class=\"form-label fw-semibold rp-oc-flabel\" for=\"rpFontColorHex\">Shqip</label>\n                    <div class=\"input-group input-group-sm\">\n                        <input name=\"FontColor\" type=\"color\" class=\"form-control form-control-color\"\n                               form=\"reviewForm\"\n                               style=\"max-width:42px\" id=\"rpFontColor\"");
            BeginWriteAttribute("value", " value=\"", 81597, "\"", 81621, 1);
            WriteAttributeValue("", 81605, Model.FontColor, 81605, 16, false);
            EndWriteAttribute();
            WriteLiteral(" />\n                        <input type=\"text\" id=\"rpFontColorHex\" class=\"form-control\"");
            BeginWriteAttribute("value", "\n                               value=\"", 81709, "\"", 81764, 1);
            WriteAttributeValue("", 81748, Model.FontColor, 81748, 16, false);
            EndWriteAttribute();
            WriteLiteral(" maxlength=\"7\" placeholder=\"#FFFFFF\" />\n                    </div>\n                </div>\n            </div>\n        </div>\n    </div>\n</div>\n\n");
            WriteLiteral("<div class=\"modal fade\" id=\"presetModal\" tabindex=\"-1\" aria-labelledby=\"presetModalLabel\" aria-hidden=\"true\">\n    <div class=\"modal-dialog modal-sm\">\n        <div class=\"modal-content\">\n            <div class=\"modal-header py-2 px-3 border-0\">\n                <h6 class=\"modal-title fw-semibold\" id=\"presetModalLabel\">Preset i ri</h6>\n                <button type=\"button\" class=\"btn-close btn-sm\" data-bs-dismiss=\"modal\"></button>\n            </div>\n            <div class=\"modal-body px-3 pt-0 pb-2\">\n                <div class=\"d-flex justify-content-center mb-3\">\n                    <div class=\"preset-card-preview\" id=\"pmPreview\">\n                        <div class=\"pc-backdrop-band\" id=\"pmPrevBd\" style=\"display:none\"></div>\n                        <div class=\"pc-arabic\" id=\"pmPrevAr\"></div>\n                        <div class=\"pc-divider\"></div>\n                        <div class=\"pc-albanian\" id=\"pmPrevAl\"></div>\n                        <div class=\"pc-ref\" id=\"pmPrevRs\"></div>\n                    </div>\n      ");
            WriteLiteral("          </div>\n                <div class=\"mb-2\">\n                    <label class=\"form-label small fw-semibold mb-1\">Emri</label>\n                    <input type=\"text\" id=\"pmName\" class=\"form-control form-control-sm\" maxlength=\"24\" placeholder=\"p.sh. Stili im…\" />\n                </div>\n                <div class=\"mb-2\">\n                    <label class=\"form-label small fw-semibold mb-1\">Fonti</label>\n                    <select id=\"pmFont\" class=\"form-select form-select-sm\">\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40223361", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40224571", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40225789", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40227002", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40228210", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40229424", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40230631", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40231841", async() => {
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
            WriteLiteral("\n                    </select>\n                </div>\n                <div class=\"row g-2 mb-2\">\n                    <div class=\"col-6\">\n                        <label class=\"form-label small fw-semibold mb-1\">Arabisht</label>\n                        <input type=\"color\" id=\"pmAr\" class=\"form-control form-control-color w-100\" value=\"#FFFFFF\" />\n                    </div>\n                    <div class=\"col-6\">\n                        <label class=\"form-label small fw-semibold mb-1\">Shqip</label>\n                        <input type=\"color\" id=\"pmAl\" class=\"form-control form-control-color w-100\" value=\"#C8C4BB\" />\n                    </div>\n                </div>\n                <div class=\"mb-2\">\n                    <label class=\"form-label small fw-semibold mb-1\">Background teksti</label>\n                    <select id=\"pmBd\" class=\"form-select form-select-sm\">\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40233967", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40235183", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40236397", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40237609", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40238826", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40240042", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40241263", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40242485", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40243696", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40244923", async() => {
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
            WriteLiteral("\n                    </select>\n                </div>\n                <div class=\"mb-0\">\n                    <label class=\"form-label small fw-semibold mb-1\">Referenca (Sure · Ajet)</label>\n                    <select id=\"pmRs\" class=\"form-select form-select-sm\">\n                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40246417", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40247624", async() => {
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
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40248833", async() => {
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
            WriteLiteral("\n                    </select>\n                </div>\n            </div>\n            <div class=\"modal-footer py-2 px-3 border-0\">\n                <button type=\"button\" class=\"btn btn-outline-danger btn-sm me-auto d-none\" id=\"pmDelete\">\n                    <i class=\"fa-solid fa-trash-can me-1\"></i>Fshi\n                </button>\n                <button type=\"button\" class=\"btn btn-outline-secondary btn-sm\" data-bs-dismiss=\"modal\">Anulo</button>\n                <button type=\"button\" class=\"btn btn-warning btn-sm\" id=\"pmSave\">\n                    <i class=\"fa-solid fa-floppy-disk me-1\"></i>Ruaj\n                </button>\n            </div>\n        </div>\n    </div>\n</div>\n\n");
            WriteLiteral("<div id=\"genToast\" class=\"gen-toast d-none\" role=\"status\">\n    <span class=\"spinner-border spinner-border-sm\" id=\"genToastSpin\"></span>\n    <i class=\"fa-solid fa-triangle-exclamation d-none\" id=\"genToastErrIcon\"></i>\n    <span id=\"genToastText\">Duke gjeneruar…</span>\n</div>\n\n<div class=\"modal fade\" id=\"genResultModal\" tabindex=\"-1\" aria-hidden=\"true\">\n    <div class=\"modal-dialog modal-dialog-centered modal-dialog-scrollable\" style=\"max-width:540px\">\n        <div class=\"modal-content\">\n            <div class=\"modal-header py-2\">\n                <h6 class=\"modal-title fw-semibold\" id=\"genResultTitle\">\n                    <i class=\"fa-solid fa-circle-check me-1\" style=\"color:var(--gold)\"></i>Video u gjenerua\n                </h6>\n                <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\" aria-label=\"Mbyll\"></button>\n            </div>\n            <div class=\"modal-body p-2 text-center\">\n                <video id=\"genResultVideo\" controls playsinline preload=\"metadata\"\n                      ");
            WriteLiteral(" style=\"width:auto;height:auto;max-width:100%;max-height:80vh;border-radius:10px;background:#000;display:block;margin:0 auto\"></video>\n");
            if (Model.HasYouTubeConnected)
            {
                WriteLiteral("                    <div class=\"mt-2 px-1 d-none\" id=\"ytPublishBox\">\n                        <input type=\"text\" id=\"ytTitle\" class=\"form-control form-control-sm mb-1\"\n                               maxlength=\"100\" placeholder=\"Titulli i YouTube\" />\n                        <textarea id=\"ytDesc\" class=\"form-control form-control-sm\" rows=\"2\"\n                                  maxlength=\"4500\" placeholder=\"Përshkrimi\"></textarea>\n                        <div class=\"small mt-1\" id=\"ytPublishStatus\"></div>\n                    </div>\n");
            }
            WriteLiteral("            </div>\n            <div class=\"modal-footer py-2 flex-wrap gap-1\">\n                <a id=\"genResultDownload\" class=\"btn btn-warning btn-sm d-inline-flex align-items-center\" download>\n                    <i class=\"fa-solid fa-download me-1\"></i>Shkarko\n                </a>\n");
            if (Model.HasYouTubeConnected)
            {
                WriteLiteral("                    <button type=\"button\" class=\"btn btn-danger btn-sm d-inline-flex align-items-center d-none\" id=\"ytPublishBtn\">\n                        <i class=\"fa-brands fa-youtube me-1\"></i>Publiko\n                        <span class=\"spinner-border spinner-border-sm ms-2 d-none\" id=\"ytPublishSpin\"></span>\n                    </button>\n");
            }
            WriteLiteral("                <button type=\"button\" class=\"btn btn-outline-secondary btn-sm\" data-bs-dismiss=\"modal\">\n                    <i class=\"fa-solid fa-pen me-1\"></i>Vazhdo editimin\n                </button>\n            </div>\n        </div>\n    </div>\n</div>\n\n<template id=\"chunkCardTemplate\">\n    <article class=\"chunk-card\">\n        <header class=\"chunk-card-head\">\n            <div class=\"chunk-card-title\">\n                <span class=\"chunk-color-dot\"></span>\n                <span class=\"chunk-index\"></span>\n            </div>\n            <div class=\"chunk-timing\">\n                <label>Ajet\n                    <input type=\"number\" class=\"chunk-ayah form-control form-control-sm\" min=\"1\" step=\"1\" />\n                </label>\n                <label>Fillimi (s)\n                    <input type=\"number\" class=\"chunk-start form-control form-control-sm\" min=\"0\" step=\"0.01\" />\n                </label>\n                <label>Kohëzgjatja (s)\n                    <input type=\"number\" class=\"chunk-duration form-c");
            WriteLiteral("ontrol-sm\" min=\"0.2\" step=\"0.01\" />\n                </label>\n            </div>\n        </header>\n        <div class=\"chunk-card-body\">\n            <label class=\"chunk-label\">Teksti arab</label>\n            <textarea class=\"chunk-arabic form-control\" dir=\"rtl\" rows=\"2\"></textarea>\n            <label class=\"chunk-label\">Perkthimi shqip</label>\n            <textarea class=\"chunk-albanian form-control\" rows=\"2\"></textarea>\n        </div>\n        <footer class=\"chunk-card-actions\">\n            <button type=\"button\" class=\"chunk-btn chunk-play d-inline-flex align-items-center\"><i class=\"fa-solid fa-play me-1\"></i>Luaj</button>\n            <button type=\"button\" class=\"chunk-btn chunk-mark-start d-inline-flex align-items-center\"\n                    title=\"Vendos fillimin e kësaj pjese te pozicioni aktual i kursorit në waveform\"><i class=\"fa-solid fa-arrow-right-to-bracket me-1\"></i>Fillimi këtu</button>\n            <button type=\"button\" class=\"chunk-btn chunk-mark-end d-inline-flex align-items-center\"\n              ");
            WriteLiteral("      title=\"Vendos fundin e kësaj pjese te pozicioni aktual i kursorit në waveform\"><i class=\"fa-solid fa-arrow-left-to-bracket me-1\"></i>Fundi këtu</button>\n            <button type=\"button\" class=\"chunk-btn chunk-split d-inline-flex align-items-center\"\n                    title=\"Ndaje në dy pjesë (te kursori nëse është brenda, ndryshe në mes)\"><i class=\"fa-solid fa-scissors me-1\"></i>Ndaj</button>\n");
            if (isHadith)
            {
                WriteLiteral("                <button type=\"button\" class=\"chunk-btn chunk-autosplit d-inline-flex align-items-center\"\n                        title=\"Ndaje këtë tekst të gjatë në disa pjesë vetë, sipas pikësimit (pikë, presje, etj.) — përkthimi shqip shpërndahet përafërsisht sipas gjatësisë së çdo pjese. Pastaj përdor Auto-sync për kohët e sakta.\">\n                    <i class=\"fa-solid fa-wand-magic-sparkles me-1\"></i>Ndaj sipas pikësimit\n                </button>\n");
            }
            WriteLiteral("            <button type=\"button\" class=\"chunk-btn chunk-merge d-inline-flex align-items-center\"><i class=\"fa-solid fa-compress me-1\"></i>Bashko</button>\n            <button type=\"button\" class=\"chunk-btn chunk-delete text-danger d-inline-flex align-items-center\"><i class=\"fa-solid fa-trash me-1\"></i>Fshij</button>\n        </footer>\n    </article>\n</template>\n\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "3a3f3745281441ae389fa51259c13e3b36d25451915cab04dcadd48712683a40258017", async() => {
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
                WriteLiteral("\n");
                WriteLiteral(@"<script>
(function () {
    var sideCard    = document.querySelector('.studio-col-phrases');
    var panes = Array.prototype.slice.call(document.querySelectorAll('[data-studio-pane]'));
    panes.forEach(function (p) {
        if (!sideCard || sideCard.contains(p)) return;
        if (!p.querySelector('[data-collapse-target]')) return;
        p._sideOrigParent = p.parentElement;
        p._sideOrigNext = p.nextElementSibling;
        p.classList.add('studio-pane-sidecard');
        var caret = p.querySelector('[data-dock-toggle]');
        if (caret) caret.setAttribute('aria-hidden', 'true');
        var head = p.querySelector('[data-collapse-target]');
        var body = head ? document.getElementById(head.getAttribute('data-collapse-target')) : null;
        if (head) { head.classList.add('open'); head._wasCollapsed = false; }
        if (body) body.classList.remove('collapsed');
        sideCard.appendChild(p);
    });
    var headerBtns = Array.prototype.slice.call(
        document.querySelectorAll('.studio-pane-header button:not([data-dock-toggle])')
    );
    var PANE_MAP = {
        'text':        'contentPane',
        'personalize': 'stylePane',
    };
    var railBtns   = Array.prototype.slice.call(document.querySelectorAll('[data-studio-panel]'));
    var topbar     = document.querySelector('.studio-topbar');
    var currentPanel = null;
    function setStudioOpenAttr(panelId) {
        document.querySelectorAll('.studio-pane-open').forEach(function (p) { p.classList.remove('studio-pane-open'); });
        if (!panelId) {
            if (topbar) topbar.removeAttribute('data-studio-open');
            return;
        }
        if (topbar) topbar.setAttribute('data-studio-open', panelId);
        var paneId = PANE_MAP[panelId];
        if (!paneId) return;
        var pane = document.querySelector('[data-studio-pane=""' + paneId + '""]');
        if (pane) pane.classList.add('studio-pane-open');
    }
    function setPanel(panelId) {
        if (panelId && currentPanel === panelId) panelId = null;
        currentPanel = panelId;
        railBtns.forEach(function (b) {
            b.classList.toggle('is-active', b.getAttribute('data-studio-panel') === panelId);
        });
        if (panelId) {
            headerBtns.forEach(function (btn) {
                if (btn._wasCollapsed === undefined) btn._wasCollapsed = !btn.classList.contains('open');
                if (btn.style.display === 'none') return;
                btn.classList.add('open');
                var target = document.getElementById(btn.getAttribute('data-collapse-target'));
                if (target) target.classList.remove('collapsed');
            });
            setStudioOpenAttr(panelId);
            return;
        }
        headerBtns.forEach(function (btn) {
            if (btn._wasCollapsed === undefined) return;
            var collapse = btn._wasCollapsed;
            delete btn._wasCollapsed;
            if (btn.style.display === 'none') return;
            if (collapse) btn.classList.remove('open');
            else btn.classList.add('open');
            var target = document.getElementById(btn.getAttribute('data-collapse-target'));
            if (target) target.classList.toggle('collapsed', collapse);
        });
        setStudioOpenAttr(null);
    }
    railBtns.forEach(function (b) {
        b.addEventListener('click', function () {
            setPanel(b.getAttribute('data-studio-panel'));
        });
    });
})();
</script>
");
            }
            );
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
