/*
 * Member management page model. It holds the organisation name and current member rows for
 * display, plus add-member fields checked by attributes, with new members defaulting to the
 * VideoCreator role.
 */
using System.ComponentModel.DataAnnotations;
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public class OrganizationMembersViewModel
{
    public string OrganizationName { get; set; } = string.Empty;
    public List<MemberRow> Members { get; set; } = [];

    // ── Add new member form ──
    [Required(ErrorMessage = "Email-i është i detyrueshëm.")]
    [EmailAddress(ErrorMessage = "Email jo i vlefshëm.")]
    public string NewEmail { get; set; } = string.Empty;

    /// <summary>
    /// MinLength counts characters, so a five-character password fails.
    /// </summary>
    [Required(ErrorMessage = "Fjalëkalimi është i detyrueshëm.")]
    [MinLength(6, ErrorMessage = "Fjalëkalimi duhet të ketë të paktën 6 karaktere.")]
    public string NewPassword { get; set; } = string.Empty;

    public OrgRole NewRole { get; set; } = OrgRole.VideoCreator;
}
