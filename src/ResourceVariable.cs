/*
 * Pairs a resource type with an integer amount in public mutable fields.
 */
namespace Pelneno
{
    public class ResourceVariable
    {
        public ResourceType type;
        public int value;

        public ResourceVariable(ResourceType type, int value)
        {
            this.type = type;
            this.value = value;
        }
    }
}
