/*
 * Creates the database only when it does not exist yet, and seeds it once with a fixed genre list.
 * An existing database is left alone, so later edits to this list never reach it.
 */
using System.Data.Entity;
using LunchCommand.Models;

namespace LunchCommand.Data {
    public class LunchCommandContextInitializer : CreateDatabaseIfNotExists<LunchCommandContext> {
        
        protected override void Seed(LunchCommandContext context) {
            base.Seed(context);
            
            context.Genres.Add("Burgers");
            context.Genres.Add("BBQ");
            context.Genres.Add("American Misc.");
            context.Genres.Add("Italian");
            context.Genres.Add("Mexican");
            context.Genres.Add("Chinese");
            context.Genres.Add("Japanese");
            context.Genres.Add("Brazilian");
            context.Genres.Add("Vietnamese");
            context.Genres.Add("Mediterranean");
            context.Genres.Add("German");
            context.Genres.Add("English / Irish");
            context.Genres.Add("Indian");
            context.Genres.Add("Others");
            context.Genres.Add("Cuban");
            // One SaveChanges call writes all fifteen genres.
            context.SaveChanges();
        }
        
    }
}
