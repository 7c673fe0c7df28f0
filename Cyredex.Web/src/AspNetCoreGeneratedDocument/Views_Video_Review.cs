/*
 * Renders the video review page as one JSON object from the view model: request id, audio URL,
 * total duration, and for each phrase its ayah, both texts, timing and title flag.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Rendering;
using Cyredex.Web.ViewModels;

#line default
#line hidden
#nullable restore
namespace AspNetCoreGeneratedDocument
{
[global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Video/Review.cshtml")]
#nullable restore
[global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
internal sealed class Views_Video_Review : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<VideoReviewViewModel>
{
    #pragma warning disable 1998
    /// <summary>
    /// Writes the whole body in one step; nothing is awaited.
    /// </summary>
    public async override global::System.Threading.Tasks.Task ExecuteAsync()
    {
#nullable restore
#line 1 "Cyredex/Cyredex.Web/Views/Video/Review.cshtml"
// Html.Raw skips HTML encoding, so the JSON is emitted verbatim, keyed by these short names rather
// than the model's property names.
Write(Html.Raw(Json.Serialize(new
{
    requestId  = Model.RequestId,
    audioUrl   = Model.AudioUrl,
    totalDur   = Model.TotalDurationSec,
    phrases    = Model.PhraseTexts.Select(p => new
    {
        ayah       = p.AyahNumber,
        arabic     = p.ArabicText,
        albanian   = p.AlbanianText,
        startSec   = p.StartSec,
        durationSec= p.DurationSec,
        isTitle    = p.IsTitle
    })
})));

#line default
#line hidden
#nullable disable
    }
}
}
