/*
 * Abstracts sending a Message and asynchronously getting back a reply of the caller's chosen type
 * T.
 */
using System.Threading.Tasks;
using tordabex.Models;

namespace tordabex
{
    public interface IDeviceTransportService
    {
        Task<T> SendMessage<T>(Message message);
    }
}
