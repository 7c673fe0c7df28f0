using Microsoft.AspNetCore.Razor.Hosting;

// MVC finds precompiled views only through these assembly attributes; the classes in
// AspNetCoreGeneratedDocument carry their paths but not the attributes.
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Site_Book), "mvc.1.0.view", "/Views/Site/Book.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Site_Download), "mvc.1.0.view", "/Views/Site/Download.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Shared__Layout), "mvc.1.0.view", "/Views/Shared/_Layout.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Video_Review), "mvc.1.0.view", "/Views/Video/Review.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Video_Studio), "mvc.1.0.view", "/Views/Video/Studio.cshtml")]
