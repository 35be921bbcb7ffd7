using System.Data.Entity;

namespace LunchCommand.Models {

    public class Genre {
        public int GenreID { get; set; }

        public string Name { get; set; }
    }

    public static class GenreSetExtensions {
        /// <summary>
        /// Adds a genre by its name, as LunchCommandContextInitializer seeds them.
        /// </summary>
        public static Genre Add(this IDbSet<Genre> genres, string name) {
            return genres.Add(new Genre { Name = name });
        }
    }
}
