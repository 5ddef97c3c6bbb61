using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Markdig;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;

namespace LorsaLio.LocalMoney.Features.Distribution;

/// <summary>
/// Translates a notice's Markdown into the HTML its popup shows.
/// </summary>
/// <remarks>
/// Raw HTML is disabled outright, and the blocks and inlines the text may
/// use are a whitelist besides: anything else refuses the whole notice.
///
/// A link must lead to the program's own site, and a picture may only come
/// from the images the notice carries as data, by the name the text gives it.
/// </remarks>
public static class NoticeMarkdown
{
    /// <summary>
    /// DisableHtml makes raw HTML in the Markdown come out as text, so the node whitelist below
    /// only has to judge Markdown constructs.
    /// </summary>
    private static readonly MarkdownPipeline Pipeline =
        new MarkdownPipelineBuilder().DisableHtml().Build();

    /// <summary>
    /// The whole value must be one base64 data URI of a PNG, JPEG or WebP picture; anything after
    /// the padding, such as a quote, fails the match.
    /// </summary>
    private static readonly Regex ImageDataPattern = new(
        @"^data:image/(png|jpeg|webp);base64,[A-Za-z0-9+/]+={0,2}$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Checked by exact runtime type, so a subclass of a listed type is refused as well.
    /// </summary>
    private static readonly HashSet<Type> AllowedTypes = new()
    {
        // plain text
        typeof(MarkdownDocument),
        typeof(ParagraphBlock),
        typeof(HeadingBlock),
        typeof(ListBlock),
        typeof(ListItemBlock),
        typeof(ContainerInline),
        typeof(LiteralInline),
        typeof(EmphasisInline),
        typeof(LineBreakInline),
        typeof(HtmlEntityInline),
        // and a link, to the site or, from its images, a picture
        typeof(LinkInline),
        typeof(AutolinkInline),
    };

    public static string? ToHtml(string? markdown, IDictionary<string, string>? images)
    {
        // Usually an empty field, which is not a refusal.
        if (string.IsNullOrWhiteSpace(markdown)) return null;

        var document = Markdown.Parse(markdown, Pipeline);

        // Descendants walks blocks and inlines alike, so one bad node anywhere refuses the whole
        // notice rather than being left out.
        foreach (var node in document.Descendants())
        {
            // Any type outside the whitelist, a code block or table for instance, refuses the
            // notice.
            if (!AllowedTypes.Contains(node.GetType())) return null;
            switch (node)
            {
                // `<https://xxx.attacker.com>` really is this type, and a
                // `mailto:` address is not the site either.
                case AutolinkInline autolink when autolink.IsEmail || !IsSiteLink(autolink.Url):
                    return null;
                // The destination the notice writer wrote is never laid on the
                // page: a picture takes its data out of the images, and anything
                // else has to be a link to the site.
                case LinkInline link when link.IsImage:
                    // The Url of a picture is only a name to look up; a missing name, a null value
                    // or data that is not an image data URI refuses the notice.
                    if (link.Url is null ||
                        images is null ||
                        !images.TryGetValue(link.Url, out var source) ||
                        source is null ||
                        !ImageDataPattern.IsMatch(source))
                        return null;
                    // Swapping in the data URI before rendering means the name the writer gave
                    // never reaches the HTML.
                    link.Url = source;
                    break;
                // A link with no Url fails IsSiteLink too, so it is refused.
                case LinkInline link when !IsSiteLink(link.Url):
                    return null;
            }
        }

        // Rendered from the checked and changed document, not parsed again from the text.
        return Markdown.ToHtml(document, Pipeline);
    }

    /// <summary>
    /// A link to the program's own site over HTTPS on its default port.
    /// </summary>
    public static bool IsSiteLink(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && uri.Scheme == Uri.UriSchemeHttps
        && uri.Host is "www.lorsalio.dev" or "lorsalio.dev"
        && uri.IsDefaultPort
        && string.IsNullOrEmpty(uri.UserInfo);
}
