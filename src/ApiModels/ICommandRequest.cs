/*
 * Requires every command request to name a room through a mandatory RoomId.
 */
using System.ComponentModel.DataAnnotations;


namespace ExchangeCloudConnector.ApiModels
{
    public interface ICommandRequest
    {
        [Required]
        string RoomId { get; set; }
    }
}
