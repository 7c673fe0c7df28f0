/*
 * Immutable record for one page of photo search results, holding the totals, the paging values, a
 * list of PexelsPhoto and the next and previous page strings.
 */
using System.Collections.Generic;

namespace Cyredex.Application.DTOs;

public record PexelsPhotoSearchResult(
    int TotalResults,
    int Page,
    int PerPage,
    List<PexelsPhoto> Photos,
    string NextPage,
    string PrevPage
);
