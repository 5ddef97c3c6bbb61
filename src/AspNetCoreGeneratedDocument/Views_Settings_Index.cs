#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #nullable restore
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::LorsaLio.LocalMoney;
    using global::LorsaLio.LocalMoney.Features.MultiLanguage;
    using global::LorsaLio.LocalMoney.ViewModels;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    #nullable restore
    /// <summary>
    /// The identifier must equal the path given for this type in the assembly-level
    /// RazorCompiledItem registration. MVC locates the view by that path.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Settings/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Settings_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalMoney.ViewModels.SettingsViewModel>
    {
        /// <summary>
        /// These attribute instances are static and shared by every render, so they must never be
        /// changed.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("form dialogForm settingsForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("method", "post", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("action", new global::Microsoft.AspNetCore.Html.HtmlString("/settings"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_4 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("autocomplete", new global::Microsoft.AspNetCore.Html.HtmlString("off"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// One buffer is shared by all tag helper attribute values. Each value is captured between
        /// BeginWriteTagHelperAttribute and EndWriteTagHelperAttribute and copied out right away,
        /// before the next one overwrites it.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The scope manager is created on first use and then reused for every tag helper scope in
        /// a render. Begin and End calls must stay paired and nested.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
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
        #line hidden
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
#nullable restore
#line 2 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
  
    // A fresh 32-hex-digit value ("N" format has no hyphens) is made on every render and appended
    // to every element id in the form. This keeps ids unique if the dialog is rendered more than
    // once into the same page. Every label "for", aria-controls and aria-labelledby below must use
    // the same formGuid as the id it points to.
    var formGuid = Guid.NewGuid().ToString("N");
    var formId = "settingsForm";
    // Tab is normalised to one of exactly three values. Anything other than "currencies" or
    // "document", including null, an empty string or a different casing such as "Currencies",
    // falls back to "general", because == on strings is an ordinal, case-sensitive comparison.
    var tab = Model.Tab == "currencies" || Model.Tab == "document" ? Model.Tab : "general";
    // Exactly one of these three flags is true, since tab can only hold one of the three names
    // above. The tab buttons and the panels depend on that to show a single selected tab and a
    // single visible panel.
    var generalTab = tab == "general";
    var documentTab = tab == "document";
    var currenciesTab = tab == "currencies";
    // An invalid RecentDocumentLimit takes precedence over the active tab when choosing where
    // focus lands. Otherwise focus follows the tab. The currencies selector skips type="hidden"
    // inputs, so it lands on the first visible field of that panel and not on a row's hidden ID.
    // The field name is compared case-insensitively, the same way as in the class helpers below.
    var focusSelector = string.Equals(Model.InvalidField, "RecentDocumentLimit", StringComparison.OrdinalIgnoreCase)
        ? "input[name='RecentDocumentLimit']"
        : currenciesTab ? ".tabs__panel[data-tab='currencies'] input:not([type='hidden'])" : documentTab ? "input[name='RecipientRequired']"
        : "input[name='AutoSaveOnModifications']";
    // A null class makes the view leave the whole class attribute out, not write class="". Only
    // BackupPath and RecentDocumentLimit can get the invalid marker from these two lines, and the
    // field names are compared case-insensitively.
    var backupClass = string.Equals(Model.InvalidField, "BackupPath", StringComparison.OrdinalIgnoreCase) ? "input--invalid" : null;
    var recentLimitClass = string.Equals(Model.InvalidField, "RecentDocumentLimit", StringComparison.OrdinalIgnoreCase) ? "input--invalid" : null;

    // A currency input is marked invalid only when both its row position and its field name match
    // the reported error, so at most one row's Name or IsoCode cell is flagged. The index is the
    // rendering position, not the currency ID, which means InvalidIndex has to count rows in the
    // same order the Currencies list is enumerated.
    string GetCurrencyFieldClass(int index, string field)
    {
        return Model.InvalidIndex == index && string.Equals(Model.InvalidField, field, StringComparison.OrdinalIgnoreCase) ? "input--invalid" : null;
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a0424a5ce2e3b4c0d78e946f850e26f6a1a695cd2d2c9d58ea2fb278b06c0d428208", async() => {
                WriteLiteral("\n    <input type=\"hidden\" name=\"PopupID\"");
                // A null PopupID makes the view leave the value attribute out entirely.
                BeginWriteAttribute("value", " value=\"", 1608, "\"", 1630, 1);
#nullable restore
#line 24 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 1616, Model.PopupID, 1616, 14, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // The normalised tab is posted under the name Tab, the same name this view reads
                // from Model.Tab, so a re-rendered form can open on the same panel. It is marked
                // data-dirty-ignore.
                WriteLiteral(" />\n    <input type=\"hidden\" name=\"Tab\" class=\"settingsForm__tab\"");
                BeginWriteAttribute("value", " value=\"", 1696, "\"", 1708, 1);
#nullable restore
#line 25 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 1704, tab, 1704, 4, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // Browsers treat the first submit button in the form as its default button when
                // Enter is pressed in a field. Placing this hidden saveAndClose button ahead of
                // all the others makes Enter mean save-and-close, not plain save. It starts
                // disabled like the visible submit buttons, and while the default button is
                // disabled, Enter in a field submits nothing.
                WriteLiteral(" data-dirty-ignore=\"true\" />\n    <button type=\"submit\" name=\"Button\" value=\"saveAndClose\" class=\"hiddenDefaultButton button--saveAndClose\" disabled>");
#nullable restore
#line 26 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                                                  Write(multiLanguageService.GetValue("forms/saveAndCloseButton"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n\n");
#nullable restore
#line 28 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
         // The error paragraph appears only for a non-empty message. Write HTML-encodes it.
         if (!string.IsNullOrEmpty(Model.Error))
        {

#line default
#line hidden
#nullable disable
                WriteLiteral("        <p class=\"dialogForm__message dialogForm__error settingsForm__error\">");
#nullable restore
#line 30 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                      Write(Model.Error);

#line default
#line hidden
#nullable disable
                WriteLiteral("</p>\n");
#nullable restore
#line 31 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
        }

#line default
#line hidden
#nullable disable
                WriteLiteral("\n    <div class=\"tabs settingsTabs\">\n        <div class=\"tabs__list\" role=\"tablist\">\n            <button type=\"button\" class=\"tabs__tab\" role=\"tab\" data-tab=\"general\"");
                // Each tab button's aria-controls must equal its panel's id, and the button's own
                // id must equal that panel's aria-labelledby. Both pairs are built from the same
                // prefix plus formGuid, so a prefix changed in one place has to change in the
                // other.
                BeginWriteAttribute("aria-selected", " aria-selected=\"", 2243, "\"", 2291, 1);
#nullable restore
#line 34 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2259, generalTab ? "true" : "false", 2259, 32, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("aria-controls", " aria-controls=\"", 2292, "\"", 2334, 2);
                WriteAttributeValue("", 2308, "settings-general-", 2308, 17, true);
#nullable restore
#line 34 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2325, formGuid, 2325, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("id", " id=\"", 2335, "\"", 2361, 2);
                WriteAttributeValue("", 2340, "tab-general-", 2340, 12, true);
#nullable restore
#line 34 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2352, formGuid, 2352, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 34 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                           Write(multiLanguageService.GetValue("settings/tab/general"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n            <button type=\"button\" class=\"tabs__tab\" role=\"tab\" data-tab=\"document\"");
                BeginWriteAttribute("aria-selected", " aria-selected=\"", 2509, "\"", 2558, 1);
#nullable restore
#line 35 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2525, documentTab ? "true" : "false", 2525, 33, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("aria-controls", " aria-controls=\"", 2559, "\"", 2602, 2);
                WriteAttributeValue("", 2575, "settings-document-", 2575, 18, true);
#nullable restore
#line 35 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2593, formGuid, 2593, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("id", " id=\"", 2603, "\"", 2630, 2);
                WriteAttributeValue("", 2608, "tab-document-", 2608, 13, true);
#nullable restore
#line 35 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2621, formGuid, 2621, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 35 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                            Write(multiLanguageService.GetValue("settings/tab/document"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n            <button type=\"button\" class=\"tabs__tab\" role=\"tab\" data-tab=\"currencies\"");
                BeginWriteAttribute("aria-selected", " aria-selected=\"", 2781, "\"", 2832, 1);
#nullable restore
#line 36 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2797, currenciesTab ? "true" : "false", 2797, 35, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("aria-controls", " aria-controls=\"", 2833, "\"", 2878, 2);
                WriteAttributeValue("", 2849, "settings-currencies-", 2849, 20, true);
#nullable restore
#line 36 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2869, formGuid, 2869, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("id", " id=\"", 2879, "\"", 2908, 2);
                WriteAttributeValue("", 2884, "tab-currencies-", 2884, 15, true);
#nullable restore
#line 36 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 2899, formGuid, 2899, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 36 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                              Write(multiLanguageService.GetValue("settings/tab/currencies"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n        </div>\n        <div");
                // This id has to match the aria-controls written on the general tab button. The
                // same pairing applies to the document and currencies panels.
                BeginWriteAttribute("id", " id=\"", 3004, "\"", 3035, 2);
                WriteAttributeValue("", 3009, "settings-general-", 3009, 17, true);
#nullable restore
#line 38 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 3026, formGuid, 3026, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" class=\"tabs__panel\" role=\"tabpanel\" data-tab=\"general\"");
                BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 3091, "\"", 3130, 2);
                WriteAttributeValue("", 3109, "tab-general-", 3109, 12, true);
#nullable restore
#line 38 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 3121, formGuid, 3121, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ");
#nullable restore
#line 38 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                          // Write(null) outputs nothing, so the active panel
                                                                                                          // gets no attribute. Every other panel gets the bare
                                                                                                          // "hidden" attribute. Inactive panels are still
                                                                                                          // rendered and still post their fields.
                                                                                                          Write(generalTab ? null : "hidden");

#line default
#line hidden
#nullable disable
                // A checkbox posts its value="true" only when it is checked. An unchecked box
                // posts nothing at all, and there is no companion hidden "false" input, so the
                // server has to read an absent field as false. The same holds for every checkbox
                // in this form.
                WriteLiteral(">\n            <div class=\"formFields\">\n                <div class=\"checkboxLabelWrapper\">\n                    <div class=\"checkbox\">\n                        <input type=\"checkbox\" name=\"AutoSaveOnModifications\"");
                BeginWriteAttribute("id", " id=\"", 3373, "\"", 3418, 2);
                WriteAttributeValue("", 3378, "input--autoSaveOnModifications-", 3378, 31, true);
#nullable restore
#line 42 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 3409, formGuid, 3409, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 42 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                       // "checked" is written as a bare attribute. A null
                                                                                                       // writes nothing, which leaves the box unchecked.
                                                                                                       Write(Model.AutoSaveOnModifications ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                        <div class=\"checkbox__display\"></div>\n                    </div>\n                    <label");
                // The label's "for" and the input's id come from the same prefix and formGuid.
                // Clicking the label toggles the box only while the two stay identical.
                BeginWriteAttribute("for", " for=\"", 3603, "\"", 3649, 2);
                WriteAttributeValue("", 3609, "input--autoSaveOnModifications-", 3609, 31, true);
#nullable restore
#line 45 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 3640, formGuid, 3640, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 3650, "\"", 3732, 1);
#nullable restore
#line 45 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 3658, multiLanguageService.GetValue("mainNav/settings/autoSaveOnModifications"), 3658, 74, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 45 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                                       Write(multiLanguageService.GetValue("mainNav/settings/autoSaveOnModifications"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                </div>\n                <div class=\"checkboxLabelWrapper\">\n                    <div class=\"checkbox\">\n                        <input type=\"checkbox\" name=\"AutoSaveOnExit\"");
                BeginWriteAttribute("id", " id=\"", 4002, "\"", 4038, 2);
                WriteAttributeValue("", 4007, "input--autoSaveOnExit-", 4007, 22, true);
#nullable restore
#line 49 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 4029, formGuid, 4029, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 49 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                            Write(Model.AutoSaveOnExit ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                        <div class=\"checkbox__display\"></div>\n                    </div>\n                    <label");
                BeginWriteAttribute("for", " for=\"", 4214, "\"", 4251, 2);
                WriteAttributeValue("", 4220, "input--autoSaveOnExit-", 4220, 22, true);
#nullable restore
#line 52 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 4242, formGuid, 4242, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 4252, "\"", 4325, 1);
#nullable restore
#line 52 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 4260, multiLanguageService.GetValue("mainNav/settings/autoSaveOnExit"), 4260, 65, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 52 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                   Write(multiLanguageService.GetValue("mainNav/settings/autoSaveOnExit"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                </div>\n                <div class=\"checkboxLabelWrapper\">\n                    <div class=\"checkbox\">\n                        <input type=\"checkbox\" name=\"PlayCashierSound\"");
                BeginWriteAttribute("id", " id=\"", 4588, "\"", 4626, 2);
                WriteAttributeValue("", 4593, "input--playCashierSound-", 4593, 24, true);
#nullable restore
#line 56 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 4617, formGuid, 4617, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 56 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                              Write(Model.PlayCashierSound ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                        <div class=\"checkbox__display\"></div>\n                    </div>\n                    <label");
                BeginWriteAttribute("for", " for=\"", 4804, "\"", 4843, 2);
                WriteAttributeValue("", 4810, "input--playCashierSound-", 4810, 24, true);
#nullable restore
#line 59 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 4834, formGuid, 4834, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 4844, "\"", 4919, 1);
#nullable restore
#line 59 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 4852, multiLanguageService.GetValue("mainNav/settings/playCashierSound"), 4852, 67, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 59 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                     Write(multiLanguageService.GetValue("mainNav/settings/playCashierSound"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                </div>\n");
#nullable restore
#line 61 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                 // When CanCheckForUpdates is false the checkbox is not rendered at all. The post
                 // then carries no AutomaticallyCheckForUpdates field, which the server cannot
                 // tell apart from an unchecked box.
                 if (Model.CanCheckForUpdates)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"AutomaticallyCheckForUpdates\"");
                BeginWriteAttribute("id", " id=\"", 5273, "\"", 5323, 2);
                WriteAttributeValue("", 5278, "input--automaticallyCheckForUpdates-", 5278, 36, true);
#nullable restore
#line 64 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 5314, formGuid, 5314, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 64 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                             Write(Model.AutomaticallyCheckForUpdates ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 5525, "\"", 5576, 2);
                WriteAttributeValue("", 5531, "input--automaticallyCheckForUpdates-", 5531, 36, true);
#nullable restore
#line 67 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 5567, formGuid, 5567, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 5577, "\"", 5664, 1);
#nullable restore
#line 67 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 5585, multiLanguageService.GetValue("mainNav/settings/automaticallyCheckForUpdates"), 5585, 79, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 67 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                                             Write(multiLanguageService.GetValue("mainNav/settings/automaticallyCheckForUpdates"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                    </div>\n");
#nullable restore
#line 69 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 70 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                 // As with the update checkbox, hiding ShowNews leaves the field absent from the
                 // post, which looks the same as unchecked.
                 if (Model.CanShowNews)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"ShowNews\"");
                BeginWriteAttribute("id", " id=\"", 6025, "\"", 6055, 2);
                WriteAttributeValue("", 6030, "input--showNews-", 6030, 16, true);
#nullable restore
#line 73 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 6046, formGuid, 6046, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 73 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                     Write(Model.ShowNews ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 6237, "\"", 6268, 2);
                WriteAttributeValue("", 6243, "input--showNews-", 6243, 16, true);
#nullable restore
#line 76 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 6259, formGuid, 6259, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 6269, "\"", 6336, 1);
#nullable restore
#line 76 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 6277, multiLanguageService.GetValue("mainNav/settings/showNews"), 6277, 59, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 76 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                           Write(multiLanguageService.GetValue("mainNav/settings/showNews"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                    </div>\n");
#nullable restore
#line 78 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                }

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div class=\"labelInputWrapper settingsRecentLimit\">\n                    <label");
                BeginWriteAttribute("for", " for=\"", 6545, "\"", 6587, 2);
                WriteAttributeValue("", 6551, "input--recentDocumentLimit-", 6551, 27, true);
#nullable restore
#line 80 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 6578, formGuid, 6578, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 6588, "\"", 6666, 1);
#nullable restore
#line 80 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 6596, multiLanguageService.GetValue("mainNav/settings/recentDocumentLimit"), 6596, 70, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 80 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                   Write(multiLanguageService.GetValue("mainNav/settings/recentDocumentLimit"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                    <input type=\"number\" name=\"RecentDocumentLimit\"");
                BeginWriteAttribute("id", " id=\"", 6814, "\"", 6855, 2);
                WriteAttributeValue("", 6819, "input--recentDocumentLimit-", 6819, 27, true);
#nullable restore
#line 81 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 6846, formGuid, 6846, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("class", " class=\"", 6856, "\"", 6881, 1);
#nullable restore
#line 81 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 6864, recentLimitClass, 6864, 17, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("value", " value=\"", 6882, "\"", 6916, 1);
#nullable restore
#line 81 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 6890, Model.RecentDocumentLimit, 6890, 26, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // The 1 to 20 range is only a browser hint here, because the form is novalidate.
                // Values outside it, or a non-number, can still be posted.
                BeginWriteAttribute("min", " min=\"", 6917, "\"", 6963, 1);
                WriteAttributeValue("", 6923, 1, 6923, 40, false);
                EndWriteAttribute();
                BeginWriteAttribute("max", " max=\"", 6964, "\"", 7010, 1);
                WriteAttributeValue("", 6970, 20, 6970, 40, false);
                EndWriteAttribute();
                WriteLiteral(" step=\"1\" inputmode=\"numeric\" autocomplete=\"off\" />\n                </div>\n                <div class=\"labelInputWrapper settingsRegionalFormat\">\n                    <label");
                BeginWriteAttribute("for", " for=\"", 7183, "\"", 7220, 2);
                WriteAttributeValue("", 7189, "input--regionalFormat-", 7189, 22, true);
#nullable restore
#line 84 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 7211, formGuid, 7211, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 7221, "\"", 7294, 1);
#nullable restore
#line 84 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 7229, multiLanguageService.GetValue("mainNav/settings/regionalFormat"), 7229, 65, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 84 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                Write(multiLanguageService.GetValue("mainNav/settings/regionalFormat"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                    <select name=\"RegionalFormat\"");
                BeginWriteAttribute("id", " id=\"", 7419, "\"", 7455, 2);
                WriteAttributeValue("", 7424, "input--regionalFormat-", 7424, 22, true);
#nullable restore
#line 85 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 7446, formGuid, 7446, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\n                        ");
                // This first option stands for the automatic regional format, and its label is
                // looked up with Model.AutomaticRegionalFormat as a second argument. The select is
                // a plain element, not a select tag helper, so OptionTagHelper chooses nothing by
                // itself. Selection rests only on the explicit "selected" written below. When no
                // option is marked, the browser shows this first option, so a RegionalFormat that
                // is null or matches no entry displays as automatic.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a0424a5ce2e3b4c0d78e946f850e26f6a1a695cd2d2c9d58ea2fb278b06c0d4236488", async() => {
                    WriteLiteral("\n                            ");
#nullable restore
#line 86 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                       Write(multiLanguageService.GetValue("mainNav/settings/regionalFormat/automatic", Model.AutomaticRegionalFormat));

#line default
#line hidden
#nullable disable
                    WriteLiteral("\n                        ");
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                // When no tag helper has replaced the element's content, the child lambda runs
                // here to produce it. This is the point where the option label text is written.
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\n");
#nullable restore
#line 88 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                         foreach (var option in Model.RegionalFormats)
                        {
                            // Names are matched case-insensitively against Model.RegionalFormat.
                            // If two entries differ only in case, both get "selected", and a
                            // single-choice select keeps the last one marked in document order.
                            if (string.Equals(option.Name, Model.RegionalFormat, StringComparison.OrdinalIgnoreCase))
                            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a0424a5ce2e3b4c0d78e946f850e26f6a1a695cd2d2c9d58ea2fb278b06c0d4238470", async() => {
#nullable restore
#line 90 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                       Write(option.Label);

#line default
#line hidden
#nullable disable
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 90 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteLiteral(option.Name);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginWriteTagHelperAttribute();
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                // An empty buffer with the minimized style renders a bare "selected" attribute
                // with no value.
                __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\n");
#nullable restore
#line 91 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a0424a5ce2e3b4c0d78e946f850e26f6a1a695cd2d2c9d58ea2fb278b06c0d4241039", async() => {
#nullable restore
#line 93 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                       Write(option.Label);

#line default
#line hidden
#nullable disable
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 93 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteLiteral(option.Name);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\n");
#nullable restore
#line 94 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                            }
                        }

#line default
#line hidden
#nullable disable
                WriteLiteral("                    </select>\n                </div>\n            </div>\n        </div>\n        <div");
                BeginWriteAttribute("id", " id=\"", 8285, "\"", 8317, 2);
                WriteAttributeValue("", 8290, "settings-document-", 8290, 18, true);
#nullable restore
#line 99 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 8308, formGuid, 8308, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" class=\"tabs__panel\" role=\"tabpanel\" data-tab=\"document\"");
                BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 8374, "\"", 8414, 2);
                WriteAttributeValue("", 8392, "tab-document-", 8392, 13, true);
#nullable restore
#line 99 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 8405, formGuid, 8405, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ");
#nullable restore
#line 99 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                        Write(documentTab ? null : "hidden");

#line default
#line hidden
#nullable disable
                WriteLiteral(">\n");
#nullable restore
#line 100 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                 // Without a document, the required-field and backup inputs are not rendered. None
                 // of RecipientRequired, MainCategoryRequired, BackupOnExit, BackupKeepOldVersions
                 // or BackupPath are posted, and the two checkbox fields look the same as
                 // unchecked.
                 if (!Model.HasDocument)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <p class=\"dialogForm__message\">");
#nullable restore
#line 102 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                          Write(multiLanguageService.GetValue("settings/document/noDocument"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</p>\n");
#nullable restore
#line 103 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <fieldset class=\"settingsForm__required\">\n                    <legend>");
#nullable restore
#line 106 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                       Write(multiLanguageService.GetValue("mainNav/settings/requiredFields"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</legend>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"RecipientRequired\"");
                BeginWriteAttribute("id", " id=\"", 8998, "\"", 9037, 2);
                WriteAttributeValue("", 9003, "input--recipientRequired-", 9003, 25, true);
#nullable restore
#line 109 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 9028, formGuid, 9028, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 109 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                 Write(Model.RecipientRequired ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 9228, "\"", 9268, 2);
                WriteAttributeValue("", 9234, "input--recipientRequired-", 9234, 25, true);
#nullable restore
#line 112 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 9259, formGuid, 9259, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 9269, "\"", 9352, 1);
#nullable restore
#line 112 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 9277, multiLanguageService.GetValue("mainNav/settings/requiredFields/recipient"), 9277, 75, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 112 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                       Write(multiLanguageService.GetValue("mainNav/settings/requiredFields/recipient"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                    </div>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"MainCategoryRequired\"");
                BeginWriteAttribute("id", " id=\"", 9645, "\"", 9687, 2);
                WriteAttributeValue("", 9650, "input--mainCategoryRequired-", 9650, 28, true);
#nullable restore
#line 116 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 9678, formGuid, 9678, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 116 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                     Write(Model.MainCategoryRequired ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 9881, "\"", 9924, 2);
                WriteAttributeValue("", 9887, "input--mainCategoryRequired-", 9887, 28, true);
#nullable restore
#line 119 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 9915, formGuid, 9915, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 9925, "\"", 10011, 1);
#nullable restore
#line 119 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 9933, multiLanguageService.GetValue("mainNav/settings/requiredFields/mainCategory"), 9933, 78, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 119 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                      Write(multiLanguageService.GetValue("mainNav/settings/requiredFields/mainCategory"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                    </div>\n                </fieldset>\n                <fieldset class=\"settingsForm__backup\">\n                    <legend>");
#nullable restore
#line 123 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                       Write(multiLanguageService.GetValue("settings/document/backup"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</legend>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"BackupOnExit\"");
                BeginWriteAttribute("id", " id=\"", 10479, "\"", 10513, 2);
                WriteAttributeValue("", 10484, "input--backupOnExit-", 10484, 20, true);
#nullable restore
#line 126 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 10504, formGuid, 10504, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 126 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                  Write(Model.BackupOnExit ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 10699, "\"", 10734, 2);
                WriteAttributeValue("", 10705, "input--backupOnExit-", 10705, 20, true);
#nullable restore
#line 129 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 10725, formGuid, 10725, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 10735, "\"", 10799, 1);
#nullable restore
#line 129 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 10743, multiLanguageService.GetValue("documents/backupAlways"), 10743, 56, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 129 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                           Write(multiLanguageService.GetValue("documents/backupAlways"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                    </div>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"BackupKeepOldVersions\"");
                BeginWriteAttribute("id", " id=\"", 11074, "\"", 11117, 2);
                WriteAttributeValue("", 11079, "input--backupKeepOldVersions-", 11079, 29, true);
#nullable restore
#line 133 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 11108, formGuid, 11108, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" value=\"true\" ");
#nullable restore
#line 133 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                         Write(Model.BackupKeepOldVersions ? "checked" : null);

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 11312, "\"", 11356, 2);
                WriteAttributeValue("", 11318, "input--backupKeepOldVersions-", 11318, 29, true);
#nullable restore
#line 136 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 11347, formGuid, 11347, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 11357, "\"", 11430, 1);
#nullable restore
#line 136 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 11365, multiLanguageService.GetValue("documents/backupKeepOldVersions"), 11365, 65, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 136 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                       Write(multiLanguageService.GetValue("documents/backupKeepOldVersions"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                    </div>\n                    <div class=\"labelInputWrapper settingsBackup__path\">\n                        <label");
                BeginWriteAttribute("for", " for=\"", 11636, "\"", 11669, 2);
                WriteAttributeValue("", 11642, "input--backupPath-", 11642, 18, true);
#nullable restore
#line 139 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 11660, formGuid, 11660, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 11670, "\"", 11740, 1);
#nullable restore
#line 139 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 11678, multiLanguageService.GetValue("settings/document/backupPath"), 11678, 62, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 139 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                           Write(multiLanguageService.GetValue("settings/document/backupPath"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                        <div class=\"inputButtonWrapper\">\n                            <input type=\"text\" name=\"BackupPath\"");
                BeginWriteAttribute("id", " id=\"", 11934, "\"", 11966, 2);
                WriteAttributeValue("", 11939, "input--backupPath-", 11939, 18, true);
#nullable restore
#line 141 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 11957, formGuid, 11957, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("class", " class=\"", 11967, "\"", 11987, 1);
#nullable restore
#line 141 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 11975, backupClass, 11975, 12, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("value", " value=\"", 11988, "\"", 12013, 1);
#nullable restore
#line 141 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 11996, Model.BackupPath, 11996, 17, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // The placeholder only shows ProposedBackupPath as a suggestion and is never
                // posted. An untouched field submits an empty BackupPath.
                BeginWriteAttribute("placeholder", " placeholder=\"", 12014, "\"", 12053, 1);
#nullable restore
#line 141 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 12028, Model.ProposedBackupPath, 12028, 25, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // type="button" keeps the browse button from submitting the form. The add and
                // remove buttons use the same type for the same reason.
                WriteLiteral(" spellcheck=\"false\" autocomplete=\"off\" />\n                            <button type=\"button\" class=\"button settingsBackup__browse\"");
                BeginWriteAttribute("title", " title=\"", 12183, "\"", 12255, 1);
#nullable restore
#line 142 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 12191, multiLanguageService.GetValue("settings/document/backupBrowse"), 12191, 64, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\n                                <span class=\"visuallyHidden\">");
#nullable restore
#line 143 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                        Write(multiLanguageService.GetValue("settings/document/backupBrowse"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\n                            </button>\n                        </div>\n                    </div>\n                </fieldset>\n");
#nullable restore
#line 148 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                }

#line default
#line hidden
#nullable disable
                WriteLiteral("        </div>\n        <div");
                BeginWriteAttribute("id", " id=\"", 12556, "\"", 12590, 2);
                WriteAttributeValue("", 12561, "settings-currencies-", 12561, 20, true);
#nullable restore
#line 150 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 12581, formGuid, 12581, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" class=\"tabs__panel\" role=\"tabpanel\" data-tab=\"currencies\"");
                BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 12649, "\"", 12691, 2);
                WriteAttributeValue("", 12667, "tab-currencies-", 12667, 15, true);
#nullable restore
#line 150 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 12682, formGuid, 12682, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" ");
#nullable restore
#line 150 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                           Write(currenciesTab ? null : "hidden");

#line default
#line hidden
#nullable disable
                WriteLiteral(">\n");
#nullable restore
#line 151 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                 // Without a document, no currency rows, add button or template are rendered, so
                 // the post carries no Currencies entries at all.
                 if (!Model.HasDocument)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <p class=\"dialogForm__message\">");
#nullable restore
#line 153 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                          Write(multiLanguageService.GetValue("settings/currencies/noDocument"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</p>\n");
#nullable restore
#line 154 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div class=\"scrollableTableWrapper settingsCurrenciesWrap\">\n                    <table class=\"table settingsCurrencies\">\n                        <thead>\n                            <tr>\n                                <th>");
#nullable restore
#line 159 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                               Write(multiLanguageService.GetValue("fields/name"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</th>\n                                <th>");
#nullable restore
#line 160 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                               Write(multiLanguageService.GetValue("fields/currencyCode"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</th>\n                                <th class=\"th--settings-remove\"><span class=\"visuallyHidden\">");
#nullable restore
#line 161 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                          Write(multiLanguageService.GetValue("settings/currencies/remove"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</span></th>\n                            </tr>\n                        </thead>\n                        <tbody class=\"settingsCurrencies__rows\">\n");
#nullable restore
#line 164 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                             // Rows are numbered from 0 and the counter goes up by exactly one per
                             // rendered row, so the posted names read Currencies[0], Currencies[1]
                             // and so on. MVC binds such an unkeyed list only while the indices
                             // run on without a gap. Any row added or removed in the browser must
                             // keep the numbering contiguous from 0, or every row after the gap is
                             // silently left out of the bound list.
                             var currencyIndex = 0;

#line default
#line hidden
#nullable disable
#nullable restore
#line 165 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                             // A null Currencies list renders an empty table body. The add button
                             // and the template are still written, so rows can still be added from
                             // a starting index of 0.
                             if (Model.Currencies != null)
                            {
                                foreach (var currency in Model.Currencies)
                                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                    <tr class=\"settingsCurrencies__row\">\n                                        <td>\n                                            <input type=\"hidden\"");
                BeginWriteAttribute("name", " name=\"", 14054, "\"", 14085, 3);
                WriteAttributeValue("", 14061, "Currencies[", 14061, 11, true);
#nullable restore
#line 169 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14072, currencyIndex, 14072, 9, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 14081, "].ID", 14081, 4, true);
                EndWriteAttribute();
                BeginWriteAttribute("value", " value=\"", 14086, "\"", 14106, 1);
#nullable restore
#line 169 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
// Each existing row posts its ID so the server can pair edited rows with stored currencies. Rows
// added from the template post an ID of 0.
WriteAttributeValue("", 14094, currency.ID, 14094, 12, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" />\n                                            <label class=\"visuallyHidden\"");
                // Ids for currency inputs add the row index after formGuid, which keeps them
                // unique across rows. The label's "for" and the input's id must be built the same
                // way.
                BeginWriteAttribute("for", " for=\"", 14184, "\"", 14229, 4);
                WriteAttributeValue("", 14190, "input--currencyName-", 14190, 20, true);
#nullable restore
#line 170 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14210, formGuid, 14210, 9, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 14219, "-", 14219, 1, true);
#nullable restore
#line 170 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14220, currencyIndex, 14220, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 14230, "\"", 14283, 1);
#nullable restore
#line 170 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14238, multiLanguageService.GetValue("fields/name"), 14238, 45, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 170 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                              Write(multiLanguageService.GetValue("fields/name"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                                            <input type=\"text\"");
                BeginWriteAttribute("name", " name=\"", 14401, "\"", 14434, 3);
                WriteAttributeValue("", 14408, "Currencies[", 14408, 11, true);
#nullable restore
#line 171 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14419, currencyIndex, 14419, 9, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 14428, "].Name", 14428, 6, true);
                EndWriteAttribute();
                BeginWriteAttribute("id", " id=\"", 14435, "\"", 14479, 4);
                WriteAttributeValue("", 14440, "input--currencyName-", 14440, 20, true);
#nullable restore
#line 171 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14460, formGuid, 14460, 9, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 14469, "-", 14469, 1, true);
#nullable restore
#line 171 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14470, currencyIndex, 14470, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("class", " class=\"", 14480, "\"", 14519, 1);
#nullable restore
#line 171 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14488, GetCurrencyFieldClass(currencyIndex, "Name"), 14488, 31, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("value", " value=\"", 14520, "\"", 14542, 1);
#nullable restore
#line 171 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14528, currency.Name, 14528, 14, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" autocomplete=\"off\" />\n                                        </td>\n                                        <td class=\"td--currencyCode\">\n                                            <label class=\"visuallyHidden\"");
                BeginWriteAttribute("for", " for=\"", 14755, "\"", 14800, 4);
                WriteAttributeValue("", 14761, "input--currencyCode-", 14761, 20, true);
#nullable restore
#line 174 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14781, formGuid, 14781, 9, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 14790, "-", 14790, 1, true);
#nullable restore
#line 174 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14791, currencyIndex, 14791, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 14801, "\"", 14862, 1);
#nullable restore
#line 174 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 14809, multiLanguageService.GetValue("fields/currencyCode"), 14809, 53, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 174 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                              Write(multiLanguageService.GetValue("fields/currencyCode"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                                            <input type=\"text\"");
                BeginWriteAttribute("name", " name=\"", 14988, "\"", 15024, 3);
                WriteAttributeValue("", 14995, "Currencies[", 14995, 11, true);
#nullable restore
#line 175 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 15006, currencyIndex, 15006, 9, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 15015, "].IsoCode", 15015, 9, true);
                EndWriteAttribute();
                BeginWriteAttribute("id", " id=\"", 15025, "\"", 15069, 4);
                WriteAttributeValue("", 15030, "input--currencyCode-", 15030, 20, true);
#nullable restore
#line 175 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 15050, formGuid, 15050, 9, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 15059, "-", 15059, 1, true);
#nullable restore
#line 175 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 15060, currencyIndex, 15060, 9, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("class", " class=\"", 15070, "\"", 15137, 2);
                WriteAttributeValue("", 15078, "settingsCurrencies__code", 15078, 24, true);
                // The fixed class always renders. The space before the invalid marker is written
                // only when GetCurrencyFieldClass returns a value, so a valid row gets exactly
                // class="settingsCurrencies__code".
                WriteAttributeValue(" ", 15102, GetCurrencyFieldClass(currencyIndex, "IsoCode"), 15103, 34, false);
                EndWriteAttribute();
                BeginWriteAttribute("value", " value=\"", 15138, "\"", 15163, 1);
#nullable restore
#line 175 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 15146, currency.IsoCode, 15146, 17, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // maxlength stops typing past 8 characters in the browser but does not limit what
                // the server receives. The same limit is repeated on the template row and must be
                // kept in step with it.
                WriteLiteral(" maxlength=\"8\" spellcheck=\"false\" autocomplete=\"off\" />\n                                        </td>\n                                        <td class=\"td--settings-remove\">\n");
#nullable restore
#line 177 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                             // Rows whose currency cannot be deleted get no remove
                                             // button. The cell is still rendered so the column
                                             // layout stays the same.
                                             if (currency.CanDelete)
                                            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                                <button type=\"button\" class=\"button button--plain settingsCurrencies__remove\"");
                BeginWriteAttribute("title", " title=\"", 15579, "\"", 15647, 1);
#nullable restore
#line 179 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 15587, multiLanguageService.GetValue("settings/currencies/remove"), 15587, 60, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\n                                                    <span class=\"visuallyHidden\">");
#nullable restore
#line 180 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                            Write(multiLanguageService.GetValue("settings/currencies/remove"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\n                                                </button>\n");
#nullable restore
#line 182 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                            }

#line default
#line hidden
#nullable disable
                WriteLiteral("                                        </td>\n                                    </tr>\n");
#nullable restore
#line 185 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                    // The index goes up only after a row has been fully written,
                                    // so every name, id and error lookup inside the row uses the
                                    // same value.
                                    currencyIndex++;
                                }
                            }

#line default
#line hidden
#nullable disable
                WriteLiteral("                        </tbody>\n                    </table>\n                </div>\n                <button type=\"button\" class=\"button settingsCurrencies__add\">");
#nullable restore
#line 189 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                          Write(multiLanguageService.GetValue("settings/currencies/add"));

#line default
#line hidden
#nullable disable
                // Content inside a template element is inert: its inputs are not part of the form
                // and are never posted, so the literal "__index__" in these names never reaches
                // the server from here. A row cloned from this template has to have "__index__"
                // replaced with the next contiguous index before it is inserted, or it will not
                // bind into Currencies.
                WriteLiteral("</button>\n                <template class=\"settingsCurrencies__template\">\n                    <tr class=\"settingsCurrencies__row\">\n                        <td>\n                            <input type=\"hidden\" name=\"Currencies[__index__].ID\" value=\"0\" />\n                            <label class=\"visuallyHidden\" for=\"input--currencyName-0\"");
                BeginWriteAttribute("title", " title=\"", 16661, "\"", 16714, 1);
#nullable restore
#line 193 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 16669, multiLanguageService.GetValue("fields/name"), 16669, 45, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 193 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                          Write(multiLanguageService.GetValue("fields/name"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                            <input type=\"text\" name=\"Currencies[__index__].Name\" id=\"input--currencyName-0\" autocomplete=\"off\" />\n                        </td>\n                        <td class=\"td--currencyCode\">\n                            <label class=\"visuallyHidden\" for=\"input--currencyCode-0\"");
                BeginWriteAttribute("title", " title=\"", 17069, "\"", 17130, 1);
#nullable restore
#line 196 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 17077, multiLanguageService.GetValue("fields/currencyCode"), 17077, 53, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 196 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                             Write(multiLanguageService.GetValue("fields/currencyCode"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\n                            <input type=\"text\" name=\"Currencies[__index__].IsoCode\" id=\"input--currencyCode-0\" class=\"settingsCurrencies__code\" maxlength=\"8\" spellcheck=\"false\" autocomplete=\"off\" />\n                        </td>\n                        <td class=\"td--settings-remove\">\n                            <button type=\"button\" class=\"button button--plain settingsCurrencies__remove\"");
                BeginWriteAttribute("title", " title=\"", 17585, "\"", 17653, 1);
#nullable restore
#line 199 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
WriteAttributeValue("", 17593, multiLanguageService.GetValue("settings/currencies/remove"), 17593, 60, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\n                                <span class=\"visuallyHidden\">");
#nullable restore
#line 200 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                        Write(multiLanguageService.GetValue("settings/currencies/remove"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\n                            </button>\n                        </td>\n                    </tr>\n                </template>\n");
#nullable restore
#line 205 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                }

#line default
#line hidden
#nullable disable
                // Both save buttons share the name Button, and only the submit button that was
                // actually clicked posts its name and value. The server therefore tells "save"
                // from "saveAndClose" by the Button field alone. Renaming either value breaks
                // that. The cancel button is type="button", so it never submits and posts nothing.
                WriteLiteral("        </div>\n    </div>\n    <div class=\"formActions\">\n        <button type=\"submit\" name=\"Button\" value=\"saveAndClose\" class=\"button button--main button--saveAndClose\" disabled>");
#nullable restore
#line 208 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                                                       Write(multiLanguageService.GetValue("forms/saveAndCloseButton"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n        <button type=\"submit\" name=\"Button\" value=\"save\" class=\"button button--save\" disabled>");
#nullable restore
#line 209 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                                               Write(multiLanguageService.GetValue("forms/saveButton"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n        <button type=\"button\" class=\"button button--cancel\" value=\"cancel\">");
#nullable restore
#line 210 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                                                                         Write(multiLanguageService.GetValue("forms/cancelButton"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n    </div>\n");
            }
            );
            // The form and render-at-end-of-form tag helpers run on the same element, with method
            // post and a literal action of /settings.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // formId is a fixed string, not made unique per render. The script at the end selects
            // the form as "#" + formId, so the id here and the script argument have to change
            // together.
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "id", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            AddHtmlAttributeValue("", 1354, formId, 1354, 7, false);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Method = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // novalidate turns off the browser's constraint validation on submit. The min, max and
            // step on the number input therefore only guide entry and never block a post. Range
            // checks have to happen on the server, which reports failures back through
            // InvalidField and InvalidIndex.
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 17 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
Write(multiLanguageService.GetValue("mainNav/settings"));

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // Write has already HTML-encoded the localized title into the buffer. Html.Raw keeps
            // it from being encoded a second time when the attribute is emitted.
            __tagHelperExecutionContext.AddHtmlAttribute("data-popup-title", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 18 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
Write(focusSelector);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // The selector contains quotes and brackets. They are encoded in the attribute and
            // decoded again by the browser when the attribute is read.
            __tagHelperExecutionContext.AddHtmlAttribute("data-initial-focus", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // bindForm receives the same id the form was rendered with, plus the PopupID that is
            // also posted as a hidden field. The script block follows the form so the element
            // exists when the call runs.
            WriteLiteral("\n<script>\n    lorsaLio.localMoney.settings.bindForm(\'#");
#nullable restore
#line 214 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                           Write(formId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\', \'");
#nullable restore
#line 214 "C:\Coding\LocalMoney\MainApp\Views\Settings\Index.cshtml"
                                                            Write(Model.PopupID);

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\n</script>\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled by the view activator before ExecuteAsync runs.
        /// multiLanguageService is the source of every localized string in this view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::LorsaLio.LocalMoney.Features.MultiLanguage.IMultiLanguageService multiLanguageService { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalMoney.ViewModels.SettingsViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
