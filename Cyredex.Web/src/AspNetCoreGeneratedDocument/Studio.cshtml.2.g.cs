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
    using Cyredex.Web;
#nullable disable
#nullable restore
    using Cyredex.Web.ViewModels;
#nullable disable
    using Microsoft.AspNetCore.Mvc.Razor;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Video/Studio.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed partial class Views_Video_Studio : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<VideoReviewViewModel>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            WriteLiteral("<script>\r\nwindow.studioData = ");
#nullable restore
#line (9,24)-(9,144) 1 "/Views/Video/Studio.cshtml"
            Write(Html.Raw(Json.Serialize(new
{
    requestId = Model.RequestId,
    audioUrl = Model.AudioUrl,
    totalDuration = Model.TotalDurationSec,
    phrases = Model.PhraseTexts.Select(p => new
    {
        ayah = p.AyahNumber,
        arabic = p.ArabicText,
        text = p.AlbanianText,
        start = p.StartSec,
        duration = p.DurationSec,
        isTitle = p.IsTitle
    })
})));

#line default
#line hidden
#nullable disable
            WriteLiteral(";\r\n</script>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
