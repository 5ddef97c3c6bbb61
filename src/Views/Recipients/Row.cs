/*
 * Renders one HTML table row for a recipient, flagging new records with an extra class and a
 * localized screen-reader label while leaving their detail cells empty. ExecuteAsync writes
 * literal markup and model values strictly in document order. The injected language service
 * supplies the translated labels. Comment and hidden-flag text also become title attributes when
 * present.
 */
using System;
using System.Threading.Tasks;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.Internal;

namespace LorsaLio.LocalMoney.Views.Recipients
{
    internal sealed class Row : RazorPage<RecipientRowViewModel>
    {
        /// <summary>
        /// Razor sets this property before ExecuteAsync runs; it is read only for new rows and for
        /// hidden existing rows.
        /// </summary>
        [RazorInject]
        public IMultiLanguageService multiLanguageService { get; private set; }

        public override Task ExecuteAsync()
        {
            WriteLiteral("\n<tr class=\"tr--recipient");
            // The modifier sits inside the already open class attribute, whose quote closes in the
            // next literal.
            Write(Model.IsNew ? " tr--recipient--new" : "");
            WriteLiteral("\" data-id=\"");
            Write(Model.ID);
            WriteLiteral("\">\n    <td class=\"td--indicator\">\n");
            if (Model.IsNew)
            {
                WriteLiteral("            <span class=\"newRecordIndicator\">\n                <span class=\"visuallyHidden\">");
                Write(multiLanguageService.GetValue("recipients/newRecord", Array.Empty<string>()));
                WriteLiteral("</span>\n            </span>\n");
            }
            WriteLiteral("    </td>\n    <td class=\"td--name\">");
            // New rows write null, which leaves the cell empty instead of showing partial data.
            Write(Model.IsNew ? null : Model.Name);
            WriteLiteral("</td>\n    <td class=\"td--alias\">");
            Write(Model.IsNew ? null : Model.Alias);
            WriteLiteral("</td>\n    <td class=\"td--accountNumber\">");
            Write(Model.IsNew ? null : Model.AccountNumber);
            WriteLiteral("</td>\n    <td class=\"td--bankName\">");
            Write(Model.IsNew ? null : Model.BankName);
            WriteLiteral("</td>\n    <td class=\"td--comment\"");
            // Computed once so the title attribute and the cell text always match; a null comment
            // drops the title entirely.
            var comment = Model.IsNew ? null : Model.Comment;
            if (comment != null)
            {
                WriteLiteral(" title=\"");
                Write(comment);
                WriteLiteral("\"");
            }
            WriteLiteral(">");
            Write(comment);
            WriteLiteral("</td>\n    <td class=\"td--hidden\">\n");
            // New rows never get the hidden icon, even when IsHidden is true.
            if (!Model.IsNew && Model.IsHidden)
            {
                var hiddenText = multiLanguageService.GetValue("fields/hidden", Array.Empty<string>());
                WriteLiteral("            <span class=\"fa fa-eye-slash\"");
                // A null translation omits the title, but the visually hidden span is still
                // written, with no text.
                if (hiddenText != null)
                {
                    WriteLiteral(" title=\"");
                    Write(hiddenText);
                    WriteLiteral("\"");
                }
                WriteLiteral(" aria-hidden=\"true\"></span>\n            <span class=\"visuallyHidden\">");
                Write(hiddenText);
                WriteLiteral("</span>\n");
            }
            WriteLiteral("    </td>\n</tr>\n");
            return Task.CompletedTask;
        }
    }
}
