/*
 * Pairs an integer errorCode with a string errorMessage, which default to 0 and null.
 */
namespace DaltaRa.Structure
{
    public class Error
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }
}
