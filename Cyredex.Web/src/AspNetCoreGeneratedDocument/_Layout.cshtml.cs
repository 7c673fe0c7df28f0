/*
 * Supplies fixed text for the shared layout page. Each method writes one literal string through
 * dcg.WriteLiteral: either a bare Albanian label or an icon element followed by a label. No method
 * takes input, reads state or awaits anything, so each one writes the same text on every call and
 * returns an already-completed task. The order in which callers invoke these methods decides the
 * order of the text on the page.
 */
namespace AspNetCoreGeneratedDocument
{
    #pragma warning disable 1591
    
    internal sealed partial class Views_Shared__Layout : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        private sealed partial class lq
        {
            /// <summary>
            /// Bare labels such as this one carry no markup, unlike the menu-item methods below
            /// that also emit an icon element.
            /// </summary>
            internal async global::System.Threading.Tasks.Task WriteVideosLabelAsync()
            {
                dcg.WriteLiteral("Videot");
            }

            internal async global::System.Threading.Tasks.Task WriteYouTubeVideosLabelAsync()
            {
                dcg.WriteLiteral("Videot YouTube");
            }

            internal async global::System.Threading.Tasks.Task WriteWallpapersLabelAsync()
            {
                dcg.WriteLiteral("Sfondet");
            }

            /// <summary>
            /// This writes the same word as WritePageSettingsMenuItemAsync, but without the gear
            /// icon, so editing one does not change the other.
            /// </summary>
            internal async global::System.Threading.Tasks.Task WriteSettingsLabelAsync()
            {
                dcg.WriteLiteral("Cilësimet");
            }

            /// <summary>
            /// Menu items pair an empty i element, whose Font Awesome "fa-solid" classes pick the
            /// icon, with label text after it. Every icon here carries the same extra attribute, so
            /// a style keyed to that attribute covers all of them only if a new item copies it too.
            /// </summary>
            internal async global::System.Threading.Tasks.Task WriteQuranVideoMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-circle-play\"></i>Video Kuranike");
            }

            internal async global::System.Threading.Tasks.Task WriteHadithVideoMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-mosque\"></i>Video Hadith");
            }

            internal async global::System.Threading.Tasks.Task WriteMushafYouTubeMenuItemAsync()
            {
                // The parentheses and colon are part of the visible label text, not markup.
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-book-open\"></i>Video YouTube (Mushaf 16:9)");
            }

            internal async global::System.Threading.Tasks.Task WriteTranslationsLabelAsync()
            {
                dcg.WriteLiteral("Përkthime");
            }

            internal async global::System.Threading.Tasks.Task WriteMyVideosLabelAsync()
            {
                dcg.WriteLiteral("Videot e mia");
            }

            internal async global::System.Threading.Tasks.Task WriteVideoLabelAsync()
            {
                dcg.WriteLiteral("Video");
            }

            internal async global::System.Threading.Tasks.Task WritePostsLabelAsync()
            {
                dcg.WriteLiteral("Postime");
            }

            internal async global::System.Threading.Tasks.Task WritePageLabelAsync()
            {
                dcg.WriteLiteral("Faqja");
            }

            /// <summary>
            /// This writes exactly the same string as WriteQuranVideoMenuItemAsync, so a wording
            /// change must be made in both to keep the menus matching.
            /// </summary>
            internal async global::System.Threading.Tasks.Task WritePageQuranVideoMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-circle-play\"></i>Video Kuranike");
            }

            /// <summary>
            /// This is identical to WriteMushafYouTubeMenuItemAsync and needs the same paired
            /// edits.
            /// </summary>
            internal async global::System.Threading.Tasks.Task WritePageMushafYouTubeMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-book-open\"></i>Video YouTube (Mushaf 16:9)");
            }

            internal async global::System.Threading.Tasks.Task WritePostMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-quote-left\"></i>Postim");
            }

            internal async global::System.Threading.Tasks.Task WriteTextPostMenuItemAsync()
            {
                // Non-ASCII letters such as "ë" sit directly in these literals, so the page's
                // output encoding has to carry them through.
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-pen-nib\"></i>Shkrim për faqen");
            }

            internal async global::System.Threading.Tasks.Task WritePdfBookMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-book\"></i>Libër (PDF)");
            }

            internal async global::System.Threading.Tasks.Task WritePageVideoMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-film\"></i>Video për faqen");
            }

            internal async global::System.Threading.Tasks.Task WriteWallpaperMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-photo-film\"></i>Sfonde");
            }

            internal async global::System.Threading.Tasks.Task WritePageSettingsMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-gear\"></i>Cilësimet");
            }

            internal async global::System.Threading.Tasks.Task WriteMembersMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-user-group\"></i>Anëtarët");
            }

            internal async global::System.Threading.Tasks.Task WriteActivityMenuItemAsync()
            {
                dcg.WriteLiteral("<i b-ln75xp0352 class=\"fa-solid fa-clock-rotate-left\"></i>Aktiviteti");
            }

            /// <summary>
            /// Like the other bare labels, this login text has no icon, so any styling has to come
            /// from the markup around the call.
            /// </summary>
            internal async global::System.Threading.Tasks.Task WriteLoginLabelAsync()
            {
                dcg.WriteLiteral("Hyr");
            }
        }
    }
}
