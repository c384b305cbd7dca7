/*
 * Holds the parameters of a get-bookings query and gives them value equality over all four fields,
 * so two requests for the same range, zone and room compare and hash alike. StartTime, EndTime and
 * RoomId are Required for model validation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ExchangeCloudConnector.ApiModels
{
    public class GetBookingsRequest : IEquatable<GetBookingsRequest>, ICommandRequest
    {
        [Required]
        public DateTime? StartTime { get; set; }
        [Required]
        public DateTime? EndTime { get; set; }
        public string TimeZone { get; set; }
        [Required]
        public string RoomId { get; set; }

        /// <summary>
        /// Nullable DateTime equality treats two missing times as equal, and the static
        /// object.Equals treats two null strings as equal, so two requests with the same fields
        /// left unset match.
        /// </summary>
        public bool Equals(GetBookingsRequest other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.StartTime.Equals(StartTime) && other.EndTime.Equals(EndTime) && Equals(other.TimeZone, TimeZone) && Equals(other.RoomId, RoomId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check means an instance of a derived type never equals a base
            // instance, which keeps the relation symmetric.
            if (obj.GetType() != typeof(GetBookingsRequest)) return false;
            return Equals((GetBookingsRequest)obj);
        }

        /// <summary>
        /// Combines the same four fields that Equals compares. It multiplies by the prime 397
        /// before each XOR so that field order affects the hash, and a null field contributes 0.
        /// Unchecked lets the multiplication wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = StartTime.HasValue ? StartTime.Value.GetHashCode() : 0;
                result = (result*397) ^ (EndTime.HasValue ? EndTime.Value.GetHashCode() : 0);;
                result = (result*397) ^ (TimeZone != null ? TimeZone.GetHashCode() : 0);
                result = (result*397) ^ (RoomId != null ? RoomId.GetHashCode() : 0);
                return result;
            }
        }

        /// <summary>
        /// Goes through the static object.Equals, which handles null on either side before calling
        /// the override.
        /// </summary>
        public static bool operator ==(GetBookingsRequest left, GetBookingsRequest right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GetBookingsRequest left, GetBookingsRequest right)
        {
            return !Equals(left, right);
        }
    }
}
