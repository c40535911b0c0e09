/*
 * Derives from NetObj with an empty constructor and finalizer and adds nothing else.
 */
namespace MyNet
{
    public class NetViewObj : NetObj 
    {
        public NetViewObj()
        {

        }

        ~NetViewObj()
        {

        }
    };
}
