/*
 * Serves the admin screen behind the CacheBuster policy. Index lists the cache entries matching an
 * optional term, and Remove (a POST with an anti-forgery token) deletes one key and redirects back
 * to Index with the same term.
 */
using EPiServer.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralmevan.CacheBuster.Repositories;
using Ralmevan.CacheBuster.Services;

namespace Ralmevan.CacheBuster.Controllers
{
    [Authorize(Policy = Constants.AuthorizationPolicyName), Route("[controller]")]
    public class CacheBusterController : Controller
    {
        private static readonly ILogger Logger = LogManager.GetLogger();

        protected readonly ICacheRepository CacheRepository;
        private const int PageSize = 25;
        public CacheBusterController(ICacheRepository cacheRepository)
        {
            CacheRepository = cacheRepository;
        }

        [Route("[action]")]
        public async Task<ActionResult> Index(string q, int pageIndex = 1)
        {
            // A missing term becomes empty, so every key is listed and the view gets an empty
            // search box.
            q = q ?? string.Empty;

            // Pages accumulate rather than skip: pageIndex 3 takes the first 75 entries. A
            // pageIndex of 0 or below yields an empty list.
            var result = CacheRepository.GetByTerm(q).Take(PageSize * pageIndex).ToList();

            ViewBag.Term = q;
            ViewBag.PageIndex = pageIndex;
            return View(GetViewLocation("Index"), result);
        }

        [HttpPost, ValidateAntiForgeryToken, Route("[action]")]
        public ActionResult Remove(string key, string term)
        {
            CacheRepository.Remove(key);
            // The redirect keeps the term but drops pageIndex, so the list falls back to the first
            // 25 entries.
            return RedirectToAction("Index", new { q = term });
        }
        private static string GetViewLocation(string viewName)
        {
            // For "Index" this gives "/Ralmevan.CacheBuster.Views/Views/CacheBuster/Index.cshtml".
            return $"/{Constants.ModuleName}.Views/Views/CacheBuster/{viewName}.cshtml";
        }
    }
}
