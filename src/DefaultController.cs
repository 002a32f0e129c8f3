/*
 * Declares an empty Web API controller that has no actions.
 */
using System.Web.Http;
public class DefaultController : ApiController
{
}
