/*
 * A plain holder for the album id and name. MustBeCreated is false by default; when true, the
 * upload worker gets or creates the album by name instead of matching it by id.
 */
namespace Photooptimizer.wizard.classes
{
    public class AlbumItem
    {
        public AlbumItem(string id, string name)
        {
            Id = id;
            Name = name;
            MustBeCreated = false;
        }

        public bool MustBeCreated
        {
            get; set;
        }
        
        public string Id
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }
    }
}
