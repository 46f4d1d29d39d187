/*
 * Base for stored objects; type name plus primary key names each file.
 */
namespace EvsaRix.LocalDB
{
    public abstract class DBModel
    {
        public abstract string GetPrimaryKey();

        public string GetTypeName()
        {
            return GetType().FullName;
        }
    }
}
