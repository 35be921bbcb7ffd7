/*
 * Shows all users ranked by lunches attended and lets the signed-in user rename themselves.
 * Passing true to the base constructor skips the default-name redirect. Without it, a user whose
 * Name still equals WindowsUsername would be sent to Edit again and again.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using LunchCommand.Data;
using LunchCommand.Models;

namespace LunchCommand.Controllers {
    
    public class UsersController : BaseController {

        public UsersController() : base(true) {
        }
        
        protected override void Initialize(System.Web.Routing.RequestContext requestContext) {
            base.Initialize(requestContext);
        }

        public ActionResult Index() {
            // Ranks by how many LunchesDecided entries have Decision set, which means lunches
            // actually attended.
            var users = DatabaseContext.Users.OrderByDescending(u => u.LunchesDecided.Where(l => l.Decision).Count()).ToArray();
            return View(users); 
        }

        public ActionResult Edit()
        {
            var user = GetUser();

            if (user == null)
                return HttpNotFound();

            // strip the domain part from the default name
            var nameParts = user.Name.Split('\\');
            user.Name = nameParts[nameParts.Length - 1];
            return View(user);
        }

        //
        // POST: /Users/Edit

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include="WindowsUsername,UserId,Name")] User user )
        {
            if (ModelState.IsValid)
            {
                // Name has a unique index, so a taken name becomes a model error instead of a
                // failed SaveChanges.
                bool userExists = DatabaseContext.Users.Any(u => u.Name == user.Name);
                if (userExists)
                {
                    ModelState.AddModelError("Name", "Name already in use.  Try another");
                }
                else
                {
                    // Only Name is copied onto the row found by the signed-in identity. The posted
                    // UserId and WindowsUsername do not choose which row changes.
                    var dbUser = GetUser();
                    dbUser.Name = user.Name;
                    DatabaseContext.Entry(dbUser).State = System.Data.Entity.EntityState.Modified;
                    DatabaseContext.SaveChanges();
                    return RedirectToAction("Index", "Home");
                }
            }
            return View(user);
        }
        
        private User GetUser() {
            return DatabaseContext.Users.Where(u => u.WindowsUsername.Equals(User.Identity.Name)).First();
        }
    }
}
