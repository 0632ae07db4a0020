using System;
using System.ComponentModel.DataAnnotations;

namespace torneTo.Web.Common.Entities
{
    /// <summary>
    /// Defines the <see cref="UserProfileImageInfo" />.
    /// </summary>
    public class UserProfileImageInfo
    {
        /// <summary>
        /// Gets or sets the ImageData.
        /// </summary>
        public Byte[] ImageData { get; set; }

        /// <summary>
        /// Gets or sets the ImageType.
        /// </summary>
        public string ImageType { get; set; }
    }
}
