using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Response model.</summary>
    public class MelmeriaGetInboxStatusResponse {

        /// <summary>
        /// Gets or sets totalPages.
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// Gets or sets items.
        /// </summary>
        public List<MelmeriaInboxItem> Items { get; set; }
    }
}
