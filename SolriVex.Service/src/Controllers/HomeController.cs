/*
 * Builds the home page's list of API calls by reading LMServiceConfig.DataAccessConfigs and adding
 * one line for each procedure a configuration defines.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using SolriVex.Service.Config;

namespace SolriVex.Service.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Message = "Modify this template to jump-start your SolriVex service API.";
            ViewBag.Methods = new List<string>();
            // Each non-empty procedure name adds one entry. For ServicePath clients with only
            // GetProc and AddProc set, the list gets GET - api/clients and POST - api/clients. The
            // /id suffix is literal text.
            foreach (var cfg in LMServiceConfig.DataAccessConfigs)
            {
                if (!string.IsNullOrEmpty(cfg.GetProc))
                {
                    ViewBag.Methods.Add(string.Format("GET - api/{0}", cfg.ServicePath));
                }
                if (!string.IsNullOrEmpty(cfg.GetByIdProc))
                {
                    ViewBag.Methods.Add(string.Format("GET - api/{0}/id", cfg.ServicePath));
                }
                if (!string.IsNullOrEmpty(cfg.AddProc))
                {
                    ViewBag.Methods.Add(string.Format("POST - api/{0}", cfg.ServicePath));
                }
                if (!string.IsNullOrEmpty(cfg.UpdateProc))
                {
                    ViewBag.Methods.Add(string.Format("PUT - api/{0}/id", cfg.ServicePath));
                }
                if (!string.IsNullOrEmpty(cfg.DeleteProc))
                {
                    ViewBag.Methods.Add(string.Format("DELETE - api/{0}/id", cfg.ServicePath));
                }
            }

            return View();
        }
    }
}
