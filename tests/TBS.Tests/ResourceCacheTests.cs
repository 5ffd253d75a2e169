using AngelXNA.Infrastructure;
using Xunit;

namespace TBS.Tests
{
    public class ResourceCacheTests
    {
        private class Res : ICacheableResource
        {
            public bool InUse;
            public bool IsInUse() { return InUse; }
            public object Clone() { return new Res(); }
        }

        [Fact]
        public void GivesAFreeResourceAndClonesWhenAllAreBusy()
        {
            ResourceCache cache = new ResourceCache();
            Res busy = new Res { InUse = true };
            cache.AddResource("fx", busy);
            Assert.Null(cache.GetResource("none"));

            ICacheableResource clone = cache.GetResource("fx");
            Assert.NotNull(clone);
            Assert.NotSame(busy, clone);
            // The clone is pooled: once free it comes back again.
            Assert.Same(clone, cache.GetResource("fx"));
        }
    }
}
