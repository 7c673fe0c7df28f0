/*
 * Login form model. Email and password carry validation attributes with their own messages, and
 * RememberMe defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace Cyredex.Web.ViewModels;

public class LoginViewModel
{
    /// <summary>
    /// Required rejects the empty default, so an untouched field fails.
    /// </summary>
    [Required(ErrorMessage = "Email-i eshte i detyrueshem.")]
    [EmailAddress(ErrorMessage = "Email-i nuk eshte i vlefshem.")]
    public string Email { get; set; } = string.Empty;

    [Required(ErrorMessage = "Fjalekalimi eshte i detyrueshem.")]
    [DataType(DataType.Password)]
    public string Password { get; set; } = string.Empty;

    public bool RememberMe { get; set; }
}
