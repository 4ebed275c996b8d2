using System;
using System.Runtime.InteropServices;

namespace Licensing
{
    internal partial class LicenseKeyProvider : System.ComponentModel.LicenseProvider
    {
        private partial class BigNumber
        {
            internal sealed partial class ModularMath
            {
                public static BigNumber GreatestCommonDivisor(BigNumber first, BigNumber second)
                {
                    BigNumber x = first;
                    BigNumber y = second;
                    BigNumber g = y;

                    while (x.yn > 1u)
                    {
                        g = x;
                        x = y % x;
                        y = g;
                    }

                    if (x == 0u)
                        return g;

                    uint u = x.yo[0];
                    uint v = y % u;
                    int shift = 0;

                    while (((v | u) & 1u) == 0u)
                    {
                        v >>= 1;
                        u >>= 1;
                        shift++;
                    }

                    while (v != 0u)
                    {
                        while ((v & 1u) == 0u)
                            v >>= 1;
                        while ((u & 1u) == 0u)
                            u >>= 1;

                        if (v >= u)
                            v = (v - u) >> 1;
                        else
                            u = (u - v) >> 1;
                    }

                    return (BigNumber)(u << shift);
                }

                public static uint InverseModuloSmall(BigNumber value, uint modulus)
                {
                    uint b = modulus;
                    uint c = value % modulus;
                    uint p0 = 0u;
                    uint p1 = 1u;

                    while (c != 0u)
                    {
                        if (c == 1u)
                            return p1;

                        p0 += b / c * p1;
                        b %= c;

                        if (b == 0u)
                            break;
                        if (b == 1u)
                            return modulus - p0;

                        p1 += c / b * p0;
                        c %= b;
                    }

                    return 0u;
                }

                public static BigNumber InverseModulo(BigNumber value, BigNumber modulus)
                {
                    if (modulus.yn == 1u)
                        return (BigNumber)InverseModuloSmall(value, modulus.yo[0]);

                    BigNumber[] p = new BigNumber[] { (BigNumber)0, (BigNumber)1 };
                    BigNumber[] q = new BigNumber[2];
                    BigNumber[] r = new BigNumber[] { (BigNumber)0, (BigNumber)0 };
                    int step = 0;
                    BigNumber a = modulus;
                    BigNumber b = value;
                    BigNumber.ax reducer = new BigNumber.ax(modulus);

                    while (b != 0u)
                    {
                        if (step > 1)
                        {
                            BigNumber next = reducer.zb(p[0], p[1] * q[0]);
                            p[0] = p[1];
                            p[1] = next;
                        }

                        BigNumber[] quotientAndRemainder = zn(a, b);
                        q[0] = q[1];
                        q[1] = quotientAndRemainder[0];
                        r[0] = r[1];
                        r[1] = quotientAndRemainder[1];
                        a = b;
                        b = quotientAndRemainder[1];
                        step++;
                    }

                    if (r[0] != 1u)
                        throw new ArithmeticException(d.StringHelper.ew(13868));

                    return reducer.zb(p[0], p[1] * q[0]);
                }
            }
        }

        internal struct VersionRecord
        {
            public IntPtr Handle;
            public NameBuffer Start;
            public NameBuffer End;
            public int Length;
        }

        [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.42")]
        internal delegate void CompletionHandler(object sender, CompletionArgs e);

        internal struct NameBuffer
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Name;
        }

        internal struct FindFileData
        {
            public IntPtr Handle;
            public int Flags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string FileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            public string ShortName;
            public uint Attributes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Reserved;
            public int ChunkSize;
            public uint CreationTime;
            public uint LastAccessTime;
            public IntPtr Owner;
            public VersionRecord Bounds;
            public VersionRecord Origin;
            public VersionRecord Extent;
            public bool IsValid;
            public VersionRecord Range;
            public VersionRecord Region;
            public int Width;
            public int Height;
        }
    }
}
