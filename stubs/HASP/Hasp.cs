// Stand-in for the HASP licence key and its .NET API (Aladdin.HASP), which cannot be had here.
// It stands for a licence check that finds no key: Login never answers StatusOk.
using System;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk,
        HaspNotFound
    }

    public class HaspFeature
    {
        public static readonly HaspFeature ProgNumDefault = new HaspFeature();
    }

    public class Hasp : IDisposable
    {
        public Hasp(HaspFeature feature)
        {
        }

        public HaspStatus Login(byte[] vendorCode)
        {
            return HaspStatus.HaspNotFound;
        }

        public void Logout()
        {
        }

        public void Dispose()
        {
        }
    }
}
