// WS-Transfer Delete request (no body; the resource is named by the reference parameters the request carries)
namespace WSTransfer
{
    public class DeleteRequest
    {
    }
}
