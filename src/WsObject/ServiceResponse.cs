namespace FFME.WsObject
{
    /// <summary>
    /// Reply in the shared Code, Message and Data shape; Data stays raw, so callers read it from
    /// Data.ToString().
    /// </summary>
    public class ServiceResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
