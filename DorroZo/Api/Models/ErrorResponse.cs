namespace DorroZo.Api.Models
{
    /// <summary>
    /// The JSON body of an API error.
    /// </summary>
    public class ErrorResponse
    {
        public string StatusCode { get; set; }
        public string ErrorDescription { get; set; }
    }
}
