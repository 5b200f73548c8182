/*
 * Wraps a single tutorial_Id for requests that target one tutorial.
 */
namespace DataLayer.Models.Request.Tutorial
{
    public class TutorialId
    {
        public int tutorial_Id { get; set; }
    }
}
