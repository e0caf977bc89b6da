/*
 * Shape of a 400 reply body; its Message becomes exception text.
 */
namespace SydaFen.Service
{
    public class BadRequestMessage
    {

        public string Message { get; set; }


    }
}
