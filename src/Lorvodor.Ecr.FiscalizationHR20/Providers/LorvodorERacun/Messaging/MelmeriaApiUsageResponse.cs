namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    using System.Collections.Generic;
    using Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Models;

    /// <summary>Response model.</summary>
    public class MelmeriaApiUsageResponse {

        /// <summary>
        /// Gets or sets items.
        /// </summary>
        public List<MelmeriaMetric> Items { get; set; }
    }
}
