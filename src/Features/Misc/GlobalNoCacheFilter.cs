using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Net.Http.Headers;

namespace LorsaLio.LocalMoney.Features.Misc
{
    public class GlobalNoCacheFilter : ActionFilterAttribute
    {
        //https://stackoverflow.com/a/49677959
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {
            bool hasResponseCacheHeader = false;
            bool actionHasCacheHeaders = false;

            // For a descriptor that is not a controller action, the attribute check is skipped and
            // the header check alone decides.
            ControllerActionDescriptor? caDescriptor = actionContext.ActionDescriptor as ControllerActionDescriptor;
            if (caDescriptor != null)
            {
                // Matches the exact ResponseCacheAttribute type on the action method, with inherit
                // set to true, not on the controller class.
                hasResponseCacheHeader = caDescriptor.MethodInfo.GetCustomAttributes(true).Any(a => a.GetType().Equals(typeof(ResponseCacheAttribute)));
            }

            // By default, we don't cache, unless the action has a ResponseCache attribute or the response
            // already carries caching headers.
            actionHasCacheHeaders = actionContext.HttpContext.Response.Headers.Any(h => h.Key.Equals(HeaderNames.CacheControl,
                                                                                                StringComparison.InvariantCultureIgnoreCase))
                                    || actionContext.HttpContext.Response.Headers.Any(h => h.Key.Equals(HeaderNames.Pragma,
                                                                                                StringComparison.InvariantCultureIgnoreCase));

            if (!hasResponseCacheHeader && !actionHasCacheHeaders)
            {
                // The indexer assignment sets each header to this single value.
                actionContext.HttpContext.Response.Headers[HeaderNames.CacheControl] = "no-cache,no-store";
                actionContext.HttpContext.Response.Headers[HeaderNames.Pragma] = "no-cache";
            }
        }
    }
}
