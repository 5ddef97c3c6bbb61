// Registers the precompiled views with MVC, which finds them only through these assembly attributes.
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Settings_Index), @"mvc.1.0.view", @"/Views/Settings/Index.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Calendar_Index), @"mvc.1.0.view", @"/Views/Calendar/Index.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Categories_ConfirmNewDialog), @"mvc.1.0.view", @"/Views/Categories/ConfirmNewDialog.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(LorsaLio.LocalMoney.Views.Recipients.Row), @"mvc.1.0.view", @"/Views/Recipients/Row.cshtml")]
