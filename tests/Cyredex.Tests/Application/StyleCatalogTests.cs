/*
 * Checks that the post style and post subtitle style catalogs find entries by key regardless of
 * case, fall back to the first entry for an unknown key (and, for PostStyleCatalog, a null one),
 * and keep their keys unique when lowercased.
 */
using Cyredex.Application.PostStyles;

namespace Cyredex.Tests.Application;

public class StyleCatalogTests
{
    [Fact]
    public void Lookup_ignores_case_and_falls_back_to_the_first_entry()
    {
        Assert.Equal("BoxedGold", PostSubtitleStyleCatalog.Get("boxedgold").Key);
        Assert.Same(PostSubtitleStyleCatalog.All[0], PostSubtitleStyleCatalog.Get("no-such-style"));
        Assert.Same(PostStyleCatalog.All[0], PostStyleCatalog.Get(null!));
        var second = PostStyleCatalog.All[1];
        Assert.Same(second, PostStyleCatalog.Get(second.Key.ToUpperInvariant()));
    }

    [Fact]
    public void Keys_are_unique_so_every_stored_choice_finds_its_own_style()
    {
        // Keys are lowercased before Distinct to match the case-insensitive lookup, so two keys
        // differing only in case fail here.
        Assert.Equal(PostStyleCatalog.All.Count, PostStyleCatalog.All.Select(s => s.Key.ToLowerInvariant()).Distinct().Count());
        Assert.Equal(PostSubtitleStyleCatalog.All.Count, PostSubtitleStyleCatalog.All.Select(s => s.Key.ToLowerInvariant()).Distinct().Count());
    }
}
