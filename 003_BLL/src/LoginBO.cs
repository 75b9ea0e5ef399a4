/*
 * Declares an empty business-layer class with no members or behavior.
 */
namespace BLL
{
    public class LoginBO
    {
    }

}
