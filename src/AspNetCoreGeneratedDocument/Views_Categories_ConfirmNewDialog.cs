/*
 * Renders a dialog asking the user to confirm creating a new category. When Model.IsSub is set, it
 * shows a message naming the new category and its parent with a single sub-category button.
 * Otherwise it shows a message with the name only, plus expenditure and revenue buttons. A cancel
 * button is always shown. The markup sits inside a form run through the form tag helpers. The body
 * is a callback that runs only when the helper output's content is produced. An inline script then
 * calls lorsaLio.localMoney.form.bindChoice with the form id and Model.PopupID. All buttons are
 * type="button", so their value attributes are what distinguish the choices.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Categories/ConfirmNewDialog.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Categories_ConfirmNewDialog : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalMoney.ViewModels.ConfirmNewCategoryDialogViewModel>
    {
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public LorsaLio.LocalMoney.Features.MultiLanguage.IMultiLanguageService multiLanguageService { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalMoney.ViewModels.ConfirmNewCategoryDialogViewModel> Html { get; private set; }
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Holds the rendered data-popup-title text between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Replaced by each Begin call and restored by the matching End call on the scope manager.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and bound to this page's writing-scope methods, so tag helper
        /// bodies are captured into buffers instead of being written straight to the response.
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
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// These attribute values are constant, so they are built once and shared by every render.
        /// This id must match the first argument passed to bindChoice at the end.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("confirmNewCategoryDialogForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("form dialogForm confirmNewCategoryDialogForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Points initial focus at the element with class button--cancel, which the cancel button
        /// below has in both branches.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("data-initial-focus", new global::Microsoft.AspNetCore.Html.HtmlString(".button--cancel"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
            // Opens the form element's scope. The lambda is its body and does not run here, only
            // when the output content is requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1d6f0192a33bac78223246a5550270f426ade2d5759bb647539611c6f0dc5dde6044", async() => {
                WriteLiteral("\n    <p class=\"dialogForm__message\">\n");
#nullable restore
#line (33,9)-(36,9) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
        
        // The message arguments are passed in placeholder order: name first, then parent name for
        // a sub-category.
        if (Model.IsSub)
        {
            

#line default
#line hidden
#nullable disable
#nullable restore
#line (34,13)-(34,106) 14 "/Views/Categories/ConfirmNewDialog.cshtml"
       Write(multiLanguageService.GetValue("transactions/confirmNewSubCategoryMessage", [Model.Name, Model.ParentName]));

#line default
#line hidden
#nullable disable
#nullable restore
#line (35,13)-(35,15) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
               
        }
        else
        {
            

#line default
#line hidden
#nullable disable
#nullable restore
#line (37,13)-(37,104) 14 "/Views/Categories/ConfirmNewDialog.cshtml"
       Write(multiLanguageService.GetValue("transactions/confirmNewCategoryMessage", [Model.Name]));

#line default
#line hidden
#nullable disable
#nullable restore
#line (38,13)-(38,15) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
               
        }
    

#line default
#line hidden
#nullable disable
                WriteLiteral("    </p>\n    <div class=\"formActions\">\n");
#nullable restore
#line (43,13)-(48,13) 16 "/Views/Categories/ConfirmNewDialog.cshtml"
                
                // Uses the same IsSub test as the message, so the text and the offered buttons
                // always agree.
                if (Model.IsSub)
                {
                

#line default
#line hidden
#nullable disable
                WriteLiteral("            <button type=\"button\" class=\"button button--main\" value=\"sub\">");
#nullable restore
#line (45,81)-(45,151) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
       Write(multiLanguageService.GetValue("transactions/createSubCategoryButton"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n");
#nullable restore
#line (46,17)-(48,13) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
                }
                else
                {
                

#line default
#line hidden
#nullable disable
                WriteLiteral("            <button type=\"button\" class=\"button button--main\" value=\"expenditure\">");
#nullable restore
#line (49,92)-(49,171) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
       Write(multiLanguageService.GetValue("transactions/createExpenditureCategoryButton"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n            <button type=\"button\" class=\"button button--main\" value=\"revenue\">");
#nullable restore
#line (50,84)-(50,160) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
       Write(multiLanguageService.GetValue("transactions/createRevenueCategoryButton"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n");
#nullable restore
#line (51,13)-(53,13) 16 "/Views/Categories/ConfirmNewDialog.cshtml"
                }
            
            

#line default
#line hidden
#nullable disable
                // Rendered in both branches. Its class is the target of data-initial-focus.
                WriteLiteral("        <button type=\"button\" class=\"button button--cancel\" value=\"cancel\">");
#nullable restore
#line (54,79)-(54,132) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
       Write(multiLanguageService.GetValue("forms/cancelButton"));

#line default
#line hidden
#nullable disable
                WriteLiteral("</button>\n    </div>\n");
            }
            );
            // Both helpers are registered on the context before RunAsync, which is what invokes
            // them against this form element.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Write encodes the localized title into the buffer. Html.Raw then keeps the already
            // encoded text from being encoded a second time in the attribute.
            BeginWriteTagHelperAttribute();
#nullable restore
#line (31,86)-(31,145) 17 "/Views/Categories/ConfirmNewDialog.cshtml"
Write(multiLanguageService.GetValue("forms/confirmDialogTitle"));

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("data-popup-title", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // If no helper replaced the body, SetOutputContentAsync runs the lambda above to fill
            // the form's content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the form scope and restores the previous execution context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The script runs after the form markup is written, with the same form id as
            // __tagHelperAttribute_0.
            WriteLiteral("\n<script>\n    lorsaLio.localMoney.form.bindChoice(\'confirmNewCategoryDialogForm\', \'");
#nullable restore
#line (58,88)-(58,105) 7 "/Views/Categories/ConfirmNewDialog.cshtml"
// The popup id is placed inside a single-quoted script string as bindChoice's second argument.
Write(Model.PopupID);

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\n</script>\n");
        }
    }
}
#pragma warning restore 1591
