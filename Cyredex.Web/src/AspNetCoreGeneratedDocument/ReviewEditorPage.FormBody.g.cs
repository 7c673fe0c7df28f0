#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Globalization;
    using global::System.Linq;
    using global::Cyredex.Domain.Enums;

    // Review and Studio are the same editor in two layouts: they share the tag-helper field block,
    // the [RazorInject] properties, the form body and the page script (ReviewEditorPage.Scripts.g.cs).
    internal abstract partial class ReviewEditorPage : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Cyredex.Web.ViewModels.VideoReviewViewModel>
    {
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_6 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-controller", "Backgrounds", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_7 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-action", "Browse", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_11 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-action", "ConfirmGenerate", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_12 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("method", "post", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_13 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("reviewForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_14 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("rp-form"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_15 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("btn btn-sm btn-outline-light ms-auto me-2 fa-solid fa-up-right-from-square"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_16 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-controller", "Settings", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_17 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-action", "Index", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_18 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Poppins", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_19 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Montserrat", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_20 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "BebasNeue", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_21 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Anton", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_22 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Oswald", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_23 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Lora", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_24 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Manrope", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_25 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "PlusJakartaSans", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_26 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "None", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_27 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Glass", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_28 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Black", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_29 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "DimBlack", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_30 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "White", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_31 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "DimWhite", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_32 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "DimGreen", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_33 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Vignette", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_34 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "BottomWhite", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_35 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "BottomBlack", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_36 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Gold", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_37 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Pill", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_38 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("effRowsTemplate"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_39 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        protected global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = default!;
        protected global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        protected string __tagHelperStringValueBuffer = default!;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        protected global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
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
        protected global::Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper;
        protected global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        protected global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        protected global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        protected global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;

        private static string Num(double? value) => value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

        private void Hidden(string name, string id, object value)
        {
            WriteLiteral("    <input type=\"hidden\" name=\"" + name + "\" id=\"" + id + "\" value=\"");
            Write(value);
            WriteLiteral("\" />\n");
        }

        private void Option(object value, object label, bool selected)
        {
            WriteLiteral("<option value=\"");
            Write(value);
            WriteLiteral(selected ? "\" selected>" : "\">");
            Write(label);
            WriteLiteral("</option>");
        }

        private void Radio(string name, string cssClass, string value, string label, bool isChecked)
        {
            WriteLiteral("<label class=\"me-2\"><input type=\"radio\" class=\"form-check-input me-1 " + cssClass + "\" name=\"" + name + "\" value=\"" + value + "\"" + (isChecked ? " checked" : "") + " />" + label + "</label>");
        }

        private void Choice(string rp, string value, string label, string current)
        {
            WriteLiteral("<button type=\"button\" class=\"btn btn-sm btn-outline-secondary rp-choice" + (value == current ? " is-selected active" : "") + "\" data-rp=\"" + rp + "\" data-val=\"" + value + "\">" + label + "</button>");
        }

        /// <summary>
        /// The editor inside the review form: the ConfirmGenerateViewModel fields, the live preview,
        /// the waveform, the chunk list and the style/title/effect controls the page script drives.
        /// </summary>
        protected void WriteReviewFormBody(bool isHadith)
        {
            var m = Model;
            var upload = m.AudioSource is AudioSourceType.UserUpload or AudioSourceType.YouTube;
            var selBg = m.BackgroundChoices.FirstOrDefault(b => b.Id == m.BackgroundAssetId);
            var selBg2 = m.BackgroundChoices.FirstOrDefault(b => b.Id == m.Background2AssetId);
            var selWm = m.WatermarkChoices.FirstOrDefault(w => w.Id == m.WatermarkAssetId);

            WriteLiteral("\n<style>\n.rp-studio-grid{display:grid;gap:1rem;grid-template-columns:300px minmax(0,1fr) 320px;align-items:start}\n@media (max-width:991.98px){.rp-studio-grid{grid-template-columns:1fr}}\n.rp-lp-phone{position:relative;width:270px;aspect-ratio:9/16;overflow:hidden;border-radius:18px;background:#0b0f0d;margin:0 auto}\n.rp-lp-bg,.rp-lp-exact{position:absolute;inset:0;width:100%;height:100%;object-fit:cover}\n.rp-lp-text{position:absolute;left:6%;right:6%;transform:translateY(-50%);text-align:center;z-index:2}\n.rp-lp-title{position:absolute;left:6%;right:6%;top:12%;z-index:3;font-weight:700}\n.rp-lp-title--left{text-align:left}.rp-lp-title--center{text-align:center}.rp-lp-title--right{text-align:right}\n.rp-lp-sep{height:1px;margin:6px 30%;background:rgba(255,255,255,.5)}\n.rp-lp-ref{font-size:8px;letter-spacing:1px;color:#C9A961;margin-top:4px}\n.rp-lp-wm{position:absolute;max-width:22%;max-height:12%;z-index:4}\n.rp-lp-social{position:absolute;left:0;right:0;bottom:4%;display:flex;gap:4px;justify-content:center;z-index:4;font-size:9px;color:#fff}\n.chunk-card{border:1px solid rgba(128,128,128,.35);border-radius:10px;padding:.6rem;margin-bottom:.6rem}\n.chunk-card.is-active{border-color:#C9A961}\n.chunk-card-head,.chunk-timing,.chunk-card-actions{display:flex;flex-wrap:wrap;gap:.5rem;align-items:center}\n.chunk-color-dot{display:inline-flex;width:22px;height:22px;border-radius:50%;align-items:center;justify-content:center;font-size:11px;color:#0F1310}\n.chunk-timing input{width:6rem}\n.gen-toast{position:fixed;right:1rem;bottom:1rem;z-index:1080;background:#0F1310;color:#fff;padding:.6rem 1rem;border-radius:10px}\n.is-on{outline:2px solid #C9A961}\n.rp-acc-body{overflow:hidden;transition:max-height .2s}\n</style>\n");

            // Posted fields (ConfirmGenerateViewModel) that have no visible control of their own.
            WriteLiteral("    <input type=\"hidden\" name=\"RequestId\" value=\"");
            Write(m.RequestId);
            WriteLiteral("\" />\n");
            Hidden("ReviewChunksJson", "ReviewChunksJson", string.Empty);
            Hidden("SurahNumber", "ReviewSurahNumber", m.SurahNumber);
            Hidden("AyahNumber", "ReviewAyahNumber", m.AyahNumber);
            Hidden("AyahNumberEnd", "ReviewAyahNumberEnd", m.AyahNumberEnd?.ToString() ?? string.Empty);
            Hidden("ReciterId", "ReviewReciterId", (int)m.CurrentReciterId);
            Hidden("AlbanianEdition", "ReviewAlbanianEdition", m.AlbanianEdition);
            Hidden("ReciterName", "ReciterNameHidden", m.ReciterDisplayName);
            Hidden("BackgroundAssetId", "ReviewBgId", m.BackgroundAssetId);
            Hidden("Background2AssetId", "ReviewBg2Id", m.Background2AssetId?.ToString() ?? string.Empty);
            Hidden("WatermarkAssetId", "ReviewWmId", m.WatermarkAssetId?.ToString() ?? string.Empty);
            Hidden("WatermarkPosition", "ReviewWmPos", (int)m.WatermarkPosition);
            Hidden("TrimStartSec", "TrimStartHidden", "0");
            Hidden("TrimEndSec", "TrimEndHidden", "0");
            Hidden("VideoStylePreset", "ReviewVideoStylePreset", m.VideoStylePreset);
            Hidden("TextSizePreset", "ReviewTextSizePreset", m.TextSizePreset);
            Hidden("SocialBarStyle", "ReviewSocialBarStyle", m.SocialBarStyle);
            Hidden("SocialBarTiming", "ReviewSocialBarTiming", m.SocialBarTiming);
            Hidden("VideoTitle", "ReviewVideoTitle", m.VideoTitle ?? string.Empty);
            Hidden("VideoTitlePosition", "ReviewVideoTitlePosition", m.VideoTitlePosition);
            Hidden("TitleFontFamily", "ReviewTitleFontFamily", m.TitleFontFamily);
            Hidden("TitleSizePreset", "ReviewTitleSizePreset", m.TitleSizePreset);
            Hidden("TitleColor", "ReviewTitleColor", m.TitleColor);
            Hidden("TitleFrameStyle", "ReviewTitleFrameStyle", m.TitleFrameStyle);
            Hidden("TitleAudioStartSec", "ReviewTitleAudioStartSec", Num(m.TitleAudioStartSec));
            Hidden("TitleAudioDurationSec", "ReviewTitleAudioDurationSec", Num(m.TitleAudioDurationSec));
            Hidden("TitleChunkSilence", "ReviewTitleChunkSilence", m.TitleChunkSilence ? "true" : "false");
            Hidden("EndSilence", "ReviewEndSilence", m.EndSilence ? "true" : "false");
            Hidden("WordHighlight", "ReviewWordHighlight", m.WordHighlight ? "true" : "false");
            Hidden("HighlightColor", "ReviewHighlightColor", m.HighlightColor);
            Hidden("OutputHeight", "ReviewOutputHeight", m.OutputHeight);

            // The data island the script starts from.
            WriteLiteral("    <script type=\"application/json\" id=\"reviewData\">");
            Write(Json.Serialize(new { requestId = m.RequestId, audioUrl = m.AudioUrl, totalDuration = m.TotalDurationSec, chunks = m.PhraseTexts }));
            WriteLiteral("</script>\n");

            WriteLiteral("<div class=\"rp-studio-grid mt-3\">\n");

            // ── Live preview ──
            WriteLiteral("<section class=\"rp-lp-card text-center\" id=\"lpCard\">\n  <div class=\"rp-lp-phone\" id=\"lpPhone\">\n    <video id=\"lpBgVideo\" class=\"rp-lp-bg\" muted loop playsinline autoplay></video>\n    <img id=\"lpBgImg\" class=\"rp-lp-bg\" alt=\"\" style=\"display:none\" />\n    <img id=\"lpExactImg\" class=\"rp-lp-exact\" alt=\"\" style=\"display:none;z-index:2\" />\n    <div id=\"lpTitle\" class=\"rp-lp-title rp-lp-title--");
            Write(m.VideoTitlePosition.ToLowerInvariant());
            WriteLiteral("\" style=\"display:none\">");
            Write(m.VideoTitle);
            WriteLiteral("</div>\n    <div class=\"rp-lp-text\" id=\"lpTextLayer\" style=\"top:");
            Write(Num(Math.Round(m.TextPositionY * 100, 1)));
            WriteLiteral("%\">\n      <div id=\"lpArabic\" dir=\"rtl\"></div>\n      <div class=\"rp-lp-sep\" id=\"lpSep\"></div>\n      <div id=\"lpAlbanian\"></div>\n      <div class=\"rp-lp-ref\" id=\"lpRef\"></div>\n    </div>\n    <img id=\"lpWatermark\" class=\"rp-lp-wm\" alt=\"\" style=\"display:none\" />\n    <div id=\"lpSocial\" class=\"rp-lp-social\"><span class=\"rp-lp-social-icon\"><i class=\"fa-brands fa-youtube\"></i></span><span class=\"rp-lp-social-icon\"><i class=\"fa-brands fa-instagram\"></i></span><span class=\"rp-lp-social-icon\"><i class=\"fa-brands fa-tiktok\"></i></span><span>");
            Write(m.SocialHandle);
            WriteLiteral("</span></div>\n  </div>\n  <button type=\"button\" class=\"btn btn-sm btn-outline-secondary mt-2\" id=\"lpExactToggle\" title=\"Teksti i vizatuar nga serveri, si në video\"><i class=\"fa-solid fa-eye me-1\"></i><span id=\"lpExactLabel\">Ekzakt: OFF</span></button>\n</section>\n");

            // ── Source, waveform and chunks ──
            WriteLiteral("<section class=\"rp-col-edit\" data-studio-pane=\"contentPane\">\n");
            if (!isHadith)
            {
                WriteLiteral("<div class=\"d-flex flex-wrap gap-2 align-items-end mb-3 rp-source\">\n  <label class=\"small\">Sure<input type=\"number\" id=\"editSurah\" class=\"form-control form-control-sm\" min=\"1\" max=\"114\" value=\"");
                Write(m.SurahNumber);
                WriteLiteral("\" /></label>\n  <label class=\"small\">Nga ajeti<input type=\"number\" id=\"editAyahFrom\" class=\"form-control form-control-sm\" min=\"1\" value=\"");
                Write(m.AyahNumber);
                WriteLiteral("\" /></label>\n  <label class=\"small\">Deri<input type=\"number\" id=\"editAyahTo\" class=\"form-control form-control-sm\" min=\"1\" value=\"");
                Write(m.AyahNumberEnd);
                WriteLiteral("\" /></label>\n");
                if (m.AudioSource == AudioSourceType.EveryAyah && m.ReciterOptions.Count > 0)
                {
                    WriteLiteral("  <label class=\"small\">Recituesi<select id=\"editReciter\" class=\"form-select form-select-sm\">");
                    foreach (var r in m.ReciterOptions) Option(r.Value, r.Text, r.Selected);
                    WriteLiteral("</select></label>\n");
                }
                WriteLiteral("  <label class=\"small\">Përkthimi<select id=\"editEdition\" class=\"form-select form-select-sm\">");
                foreach (var e in global::Cyredex.Web.Helpers.QuranEditions.GetSelectList(m.AlbanianEdition)) Option(e.Value, e.Text, e.Selected);
                WriteLiteral("</select></label>\n</div>\n");
            }

            WriteLiteral("<div class=\"card p-2 mb-3\" id=\"waveformCard\">\n  <div class=\"d-flex flex-wrap gap-1 align-items-center mb-2\">\n    <button type=\"button\" class=\"btn btn-sm btn-success\" id=\"wavePlayPause\"><i class=\"fa-solid fa-play\"></i><span> Luaj të gjithën</span></button>\n    <span class=\"small ms-1\"><span id=\"waveCurrent\">0.00</span> / <span id=\"waveTotal\">");
            Write(Num(m.TotalDurationSec));
            WriteLiteral("</span>s</span>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"loopToggleBtn\" title=\"Përsërit pjesën aktive (L)\"><i class=\"fa-solid fa-repeat\"></i></button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"undoBtn\" title=\"Zhbëj (Ctrl+Z)\" disabled><i class=\"fa-solid fa-rotate-left\"></i></button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"redoBtn\" title=\"Ribëj (Ctrl+Y)\" disabled><i class=\"fa-solid fa-rotate-right\"></i></button>\n    <input type=\"range\" id=\"waveZoom\" class=\"form-range\" style=\"width:110px\" min=\"0\" max=\"240\" step=\"10\" value=\"0\" title=\"Zmadho\" />\n");
            if (upload)
            {
                WriteLiteral("    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"trimToggleBtn\"><i class=\"fa-solid fa-scissors me-1\"></i>Prit</button>\n");
                if (!isHadith)
                    WriteLiteral("    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"titleLinkToggleBtn\"><i class=\"fa-solid fa-heading me-1\"></i>Titulli në audio</button>\n");
            }
            if (m.AudioSource != AudioSourceType.EveryAyah)
                WriteLiteral("    <button type=\"button\" class=\"btn btn-sm btn-outline-warning\" id=\"autoSyncBtn\"><i class=\"fa-solid fa-wand-magic-sparkles me-1\"></i>Auto-sync<span class=\"spinner-border spinner-border-sm ms-1 d-none\" id=\"autoSyncSpin\"></span></button>\n");
            WriteLiteral("  </div>\n  <div id=\"waveform\"></div>\n  <div id=\"waveTimeline\"></div>\n  <div id=\"waveformMissing\" class=\"small text-muted d-none\">Valët e zërit nuk u ngarkuan — pjesët mund të redaktohen me kohët në sekonda.</div>\n  <audio id=\"rpReviewAudio\" preload=\"auto\" class=\"d-none\"></audio>\n");
            if (upload)
            {
                WriteLiteral("  <div id=\"trimBar\" class=\"d-none mt-2 d-flex flex-wrap gap-1 align-items-center\">\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"trimAutoBtn\">Hiq heshtjen vetë</button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"trimMarkStartBtn\">Fillimi këtu</button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"trimMarkEndBtn\">Fundi këtu</button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"trimPlayBtn\"><i class=\"fa-solid fa-play\"></i></button>\n    <button type=\"button\" class=\"btn btn-sm btn-warning\" id=\"trimApplyBtn\">Apliko</button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-danger\" id=\"trimResetBtn\" style=\"display:none\">Rikthe</button>\n    <span class=\"small\" id=\"trimReadout\"></span>\n    <span class=\"small\" id=\"trimStatus\"></span>\n  </div>\n");
                if (!isHadith)
                    WriteLiteral("  <div id=\"titleLinkBar\" class=\"d-none mt-2 d-flex flex-wrap gap-1 align-items-center\">\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"titleLinkMarkStartBtn\">Fillimi këtu</button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"titleLinkMarkEndBtn\">Fundi këtu</button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"titleLinkPlayBtn\"><i class=\"fa-solid fa-play\"></i></button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-danger\" id=\"titleLinkClearBtn\">Hiq</button>\n    <span class=\"small\" id=\"titleLinkReadout\"></span>\n  </div>\n");
            }
            WriteLiteral("</div>\n");

            WriteLiteral("<div class=\"rp-script-panel\">\n  <div class=\"d-flex flex-wrap gap-1 align-items-center mb-2\">\n    <strong class=\"me-auto\">Pjesët · <span id=\"scriptChunkCount\">");
            Write(m.PhraseTexts.Count);
            WriteLiteral(" pjesë</span></strong>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"addChunkBtn\"><i class=\"fa-solid fa-plus me-1\"></i>Shto</button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"reflowChunksBtn\" title=\"Rendit pjesët pa hapësira\"><i class=\"fa-solid fa-align-justify\"></i></button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"exportChunksBtn\" title=\"Eksporto JSON\"><i class=\"fa-solid fa-file-export\"></i></button>\n    <button type=\"button\" class=\"btn btn-sm btn-outline-secondary\" id=\"importChunksBtn\" title=\"Importo JSON\"><i class=\"fa-solid fa-file-import\"></i></button>\n    <input type=\"file\" id=\"importChunksFile\" accept=\".json,application/json\" class=\"d-none\" />\n  </div>\n  <div id=\"chunkList\"></div>\n</div>\n");

            // Replace the voice (ReplaceAudio) keeping the chunks.
            WriteLiteral("<details class=\"card p-2 mt-3\"><summary>Ndrysho zërin</summary>\n  <div class=\"d-flex flex-wrap gap-2 my-2\">");
            if (!isHadith && m.ReciterOptions.Count > 0) Radio("voiceMode", "", "everyayah", "Recitues", false);
            Radio("voiceMode", "", "upload", "Skedar", true);
            Radio("voiceMode", "", "youtube", "YouTube", false);
            WriteLiteral("</div>\n");
            if (!isHadith && m.ReciterOptions.Count > 0)
            {
                WriteLiteral("  <div data-voice=\"everyayah\"><select id=\"voiceReciter\" class=\"form-select form-select-sm\">");
                foreach (var r in m.ReciterOptions) Option(r.Value, r.Text, r.Selected);
                WriteLiteral("</select></div>\n");
            }
            WriteLiteral("  <div data-voice=\"upload\"><input type=\"file\" id=\"voiceFile\" class=\"form-control form-control-sm\" accept=\"audio/*,video/*\" /></div>\n  <div data-voice=\"youtube\"><input type=\"text\" id=\"voiceYoutube\" class=\"form-control form-control-sm\" placeholder=\"https://youtube.com/...\" /></div>\n  <div data-voice=\"upload youtube\" class=\"mt-1\"><input type=\"text\" id=\"voiceReciterName\" class=\"form-control form-control-sm\" maxlength=\"120\" placeholder=\"Emri i recituesit\" /></div>\n  <div class=\"mt-2\"><button type=\"button\" class=\"btn btn-sm btn-outline-warning\" id=\"voiceApplyBtn\">Vendos zërin<span class=\"spinner-border spinner-border-sm ms-1 d-none\" id=\"voiceSpin\"></span></button> <span class=\"small text-danger\" id=\"voiceError\"></span></div>\n</details>\n</section>\n");

            // ── Style, title, effects and the generate actions ──
            WriteLiteral("<section class=\"rp-col-style\" data-studio-pane=\"stylePane\">\n");
            WriteLiteral("<div class=\"mb-2\"><div class=\"small fw-semibold\">Sfondi: <span id=\"sum-bg\">");
            Write(selBg?.DisplayName ?? "—");
            WriteLiteral("</span></div>\n  <button type=\"button\" class=\"btn btn-sm btn-outline-secondary w-100 text-start bg-hero\" id=\"bgHero\" data-bs-toggle=\"offcanvas\" data-bs-target=\"#bgOffcanvas\"><span class=\"bg-hero__media\" id=\"bgHeroMedia\"></span><span class=\"bg-hero__name\" id=\"bgHeroName\">");
            Write(selBg?.DisplayName ?? "Zgjidh sfondin");
            WriteLiteral("</span></button>\n  <div class=\"btn-group btn-group-sm mt-1\"><button type=\"button\" class=\"btn btn-outline-secondary\" id=\"bgPrevBtn\"><i class=\"fa-solid fa-chevron-left\"></i></button><button type=\"button\" class=\"btn btn-outline-secondary\" id=\"bgShuffleBtn\" title=\"Rastësor\"><i class=\"fa-solid fa-shuffle\"></i></button><button type=\"button\" class=\"btn btn-outline-secondary\" id=\"bgNextBtn\"><i class=\"fa-solid fa-chevron-right\"></i></button></div>\n</div>\n");
            WriteLiteral("<div class=\"mb-2\"><div class=\"small fw-semibold\">Sfondi i dytë: <span id=\"sum-bg2\">");
            Write(selBg2?.DisplayName ?? "Asnjë");
            WriteLiteral("</span></div>\n  <button type=\"button\" class=\"btn btn-sm btn-outline-secondary w-100 text-start bg-hero\" id=\"bg2Hero\" data-bs-toggle=\"offcanvas\" data-bs-target=\"#bg2Offcanvas\">");
            Write(selBg2?.DisplayName ?? "Shto sfond të dytë");
            WriteLiteral("</button>\n</div>\n");
            WriteLiteral("<div class=\"mb-2\"><div class=\"small fw-semibold\">Watermark: <span id=\"sum-wm\">");
            Write(selWm?.DisplayName ?? "Asnjë");
            WriteLiteral("</span></div>\n  <button type=\"button\" class=\"btn btn-sm btn-outline-secondary w-100 text-start bg-hero\" id=\"wmHero\" data-bs-toggle=\"offcanvas\" data-bs-target=\"#wmOffcanvas\"><span id=\"wmHeroName\">");
            Write(selWm?.DisplayName ?? "Shto watermark");
            WriteLiteral("</span></button>\n  <div id=\"wmPosWrap\" class=\"mt-1" + (selWm is null ? " d-none" : "") + "\"><select id=\"wmPosSelect\" class=\"form-select form-select-sm\">");
            var positions = new[] { "Lart majtas", "Lart në mes", "Lart djathtas", "Mes majtas", "Qendër", "Mes djathtas", "Poshtë majtas", "Poshtë në mes", "Poshtë djathtas" };
            for (var i = 0; i < positions.Length; i++) Option(i, positions[i], i == (int)m.WatermarkPosition);
            WriteLiteral("</select></div>\n</div>\n");
            WriteLiteral("<div class=\"mb-2\"><label class=\"small fw-semibold\" for=\"ReviewEsId\">Ekrani i fundit</label><select name=\"EndScreenAssetId\" id=\"ReviewEsId\" class=\"form-select form-select-sm\">");
            Option(string.Empty, "Asnjë", m.EndScreenAssetId is null);
            foreach (var es in m.EndScreenChoices) Option(es.Id, es.DisplayName, es.Id == m.EndScreenAssetId);
            WriteLiteral("</select></div>\n");

            WriteLiteral("<button type=\"button\" class=\"btn btn-sm btn-outline-secondary w-100 text-start mb-2\" data-bs-toggle=\"offcanvas\" data-bs-target=\"#styleOffcanvas\"><i class=\"fa-solid fa-wand-magic-sparkles me-1\"></i>Stili: <span id=\"styleTriggerName\">Custom</span></button>\n");
            var sizes = new[] { ("Smaller", "XS"), ("Small", "S"), ("Medium", "M"), ("Large", "L") };
            WriteLiteral("<div class=\"small mb-1\">Arabisht ");
            foreach (var (v, l) in sizes) Radio("ArabicTextSizePreset", "", v, l, v == m.ArabicTextSizePreset);
            WriteLiteral("</div>\n<div class=\"small mb-1\">Shqip ");
            foreach (var (v, l) in sizes) Radio("AlbanianTextSizePreset", "", v, l, v == m.AlbanianTextSizePreset);
            WriteLiteral("</div>\n<label class=\"small w-100 mb-2\">Pozicioni i tekstit <input type=\"range\" name=\"TextPositionY\" id=\"rpTextPositionY\" class=\"form-range\" min=\"0.2\" max=\"0.8\" step=\"0.01\" value=\"");
            Write(Num(m.TextPositionY));
            WriteLiteral("\" /></label>\n");

            // Title
            WriteLiteral("<div class=\"rp-acc card p-2 mb-2\" id=\"acc-title\"><div class=\"fw-semibold\">Titulli i videos: <span id=\"sum-title\">");
            Write(string.IsNullOrWhiteSpace(m.VideoTitle) ? "Asnjë" : m.VideoTitle);
            WriteLiteral("</span></div>\n  <input type=\"text\" id=\"videoTitleInput\" class=\"form-control form-control-sm my-1\" maxlength=\"120\" placeholder=\"Titulli (opsional)\" value=\"");
            Write(m.VideoTitle);
            WriteLiteral("\" />\n  <div class=\"btn-group btn-group-sm mb-1\">");
            foreach (var (v, l) in new[] { ("Left", "Majtas"), ("Center", "Qendër"), ("Right", "Djathtas") }) Choice("title-position", v, l, m.VideoTitlePosition);
            WriteLiteral("</div>\n  <div class=\"d-flex gap-1 mb-1\"><select id=\"titleFontFamilySelect\" class=\"form-select form-select-sm\">");
            foreach (var f in new[] { "Montserrat", "Poppins", "BebasNeue", "Anton", "Oswald", "Lora", "Manrope", "PlusJakartaSans", "Oriental" }) Option(f, f, f == m.TitleFontFamily);
            WriteLiteral("</select><input type=\"color\" id=\"titleColorInput\" class=\"form-control form-control-color\" value=\"");
            Write(m.TitleColor);
            WriteLiteral("\" /></div>\n  <div class=\"small\">");
            foreach (var (v, l) in sizes) Radio("TitleSizeChoice", "title-size-input", v, l, v == m.TitleSizePreset);
            WriteLiteral("</div>\n  <div class=\"small\">");
            Radio("TitleFrameChoice", "title-frame-input", "None", "Pa kornizë", m.TitleFrameStyle != "Oriental");
            Radio("TitleFrameChoice", "title-frame-input", "Oriental", "Orientale", m.TitleFrameStyle == "Oriental");
            WriteLiteral("<span class=\"text-muted ms-1\" id=\"titleIntroHint\"></span></div>\n");
            if (isHadith)
                WriteLiteral("  <label class=\"small\"><input type=\"checkbox\" class=\"form-check-input me-1\" id=\"titleChunkSilenceInput\"" + (m.TitleChunkSilence ? " checked" : "") + " />Hesht zërin gjatë titullit</label>\n");
            WriteLiteral("</div>\n");

            // Effects and quality
            WriteLiteral("<div class=\"rp-acc card p-2 mb-2\" id=\"acc-effects\"><button type=\"button\" class=\"btn btn-link p-0 text-start rp-acc-hdr\" data-acc=\"acc-effects\">Efektet · <span id=\"sum-karaoke\">");
            WriteLiteral(m.WordHighlight ? "Aktiv" : "Joaktiv");
            WriteLiteral("</span> · <span id=\"sum-quality\">");
            WriteLiteral(m.OutputHeight == 1920 ? "1080p (HD)" : "720p (Shpejt)");
            WriteLiteral("</span></button>\n  <div class=\"rp-acc-body\">\n    <label class=\"small d-block\"><input type=\"checkbox\" class=\"form-check-input me-1\" id=\"karaokeToggle\"" + (m.WordHighlight ? " checked" : "") + " />Ngjyros fjalën që lexohet</label>\n    <input type=\"color\" id=\"karaokeColor\" class=\"form-control form-control-color\" value=\"");
            Write(m.HighlightColor);
            WriteLiteral("\" />\n    <label class=\"small d-block\"><input type=\"checkbox\" class=\"form-check-input me-1\" id=\"endSilenceInput\"" + (m.EndSilence ? " checked" : "") + " />Heshtje në fund</label>\n    <div class=\"small\">");
            Radio("VideoBitrateKbps", "", "2500", "Standard", m.VideoBitrateKbps != 4000);
            Radio("VideoBitrateKbps", "", "4000", "High", m.VideoBitrateKbps == 4000);
            WriteLiteral("</div>\n    <div class=\"small\">");
            Radio("OutputHeightChoice", "", "1280", "720p", m.OutputHeight != 1920);
            Radio("OutputHeightChoice", "", "1920", "1080p", m.OutputHeight == 1920);
            WriteLiteral("</div>\n  </div>\n</div>\n");

            // Social bar
            WriteLiteral("<div class=\"rp-acc card p-2 mb-2\" id=\"acc-social\"><button type=\"button\" class=\"btn btn-link p-0 text-start rp-acc-hdr\" data-acc=\"acc-social\">Shiriti social · <span id=\"sum-social\">");
            Write(m.SocialBarStyle);
            WriteLiteral("</span></button>\n  <div class=\"rp-acc-body\">\n    <div class=\"d-flex flex-wrap gap-1 my-1\">");
            foreach (var s in new[] { "None", "Ghost", "Subtle", "Solid", "WhiteIcons", "BlackIcons", "Custom" }) Choice("social", s, s, m.SocialBarStyle);
            WriteLiteral("</div>\n    <div id=\"socialColorRow\" class=\"d-flex gap-1" + (m.SocialBarStyle == "Custom" ? "" : " d-none") + "\"><span id=\"socialCustomSwatch\" class=\"rounded\" style=\"width:24px;background:");
            Write(m.SocialBarColor);
            WriteLiteral("\"></span><input type=\"color\" name=\"SocialBarColor\" id=\"rpSocialColor\" class=\"form-control form-control-color\" value=\"");
            Write(m.SocialBarColor);
            WriteLiteral("\" /><input type=\"text\" id=\"rpSocialColorHex\" class=\"form-control form-control-sm\" maxlength=\"7\" value=\"");
            Write(m.SocialBarColor);
            WriteLiteral("\" /></div>\n    <div class=\"btn-group btn-group-sm mt-1\">");
            foreach (var (v, l) in new[] { ("Start", "Fillimi"), ("End", "Fundi"), ("Full", "Gjithë videon") }) Choice("social-timing", v, l, m.SocialBarTiming);
            WriteLiteral("</div>\n  </div>\n</div>\n<button type=\"button\" class=\"btn btn-link btn-sm p-0 mb-2\" id=\"rpMoreBtn\">Më shumë cilësime</button>\n");

            // Actions
            WriteLiteral("<div class=\"d-grid gap-2\">\n  <button type=\"button\" class=\"btn btn-outline-secondary\" id=\"draftPreviewBtn\" title=\"Render i shpejtë me cilësi të ulët (D)\"><i class=\"fa-solid fa-film me-1\"></i>Draft<span class=\"spinner-border spinner-border-sm ms-2 d-none\" id=\"draftSpinner\"></span></button>\n  <button type=\"button\" class=\"btn btn-outline-secondary\" id=\"saveTemplateBtn\"><i class=\"fa-solid fa-floppy-disk me-1\"></i>Ruaj si template</button>\n  <button type=\"submit\" class=\"btn btn-warning\" id=\"confirmGenerateBtn\"><i class=\"fa-solid fa-circle-check me-1\"></i>Gjenero videon<span class=\"spinner-border spinner-border-sm ms-2 d-none\" id=\"reviewSpinner\"></span></button>\n</div>\n</section>\n</div>\n");
        }

        // Setters are protected, not private: the activator sets them through the derived view type.
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; protected set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; protected set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; protected set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; protected set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Cyredex.Web.ViewModels.VideoReviewViewModel> Html { get; protected set; } = default!;
    }

    internal sealed partial class Views_Video_Review
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("btn btn-sm btn-outline-secondary mt-2 fa-solid fa-table-columns"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-controller", "Video", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-action", "Studio", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("title", new global::Microsoft.AspNetCore.Html.HtmlString("Hap në Studio"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
