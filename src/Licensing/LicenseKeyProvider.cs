/*
 * Checks license keys by splitting a Base64 blob into a payload and a trailing 256-byte RSA
 * signature, verifying the signature against the embedded public modulus, and reading the payload
 * as "name=value" lines. GetLicense loads the stored key from LicenseHolder and makes it current
 * only when it yields fields. jj chooses its work from boolean flags, tested in order: register,
 * verify, payload extraction into SignatureCodec, status text, and key validation. LicenseData
 * stores a key with a tick timestamp under AES. BigNumber wraps BigInteger with a few arithmetic
 * operators and modular subtraction.
 */
using System.ComponentModel;
using System.Resources;
using System.Security.Cryptography;
using System;
using System.Collections;
using System.IO;
using System.Numerics;
using System.Text;
using Encryption;
using Holders;
using Messaging;

#pragma warning disable 1591

namespace Licensing
{
	partial class LicenseKeyProvider : LicenseProvider {
		internal static readonly object hs = new object();
		/// <summary>
		/// Computed once at type initialization; a SHA-256 digest is 32 bytes, the length of an
		/// AES-256 key.
		/// </summary>
		internal static byte[] hw = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
		/// <summary>
		/// Both arrays are 16 ASCII bytes, which equals the AES block size and so the length of an
		/// AES IV.
		/// </summary>
		internal static byte[] ie = Encoding.ASCII.GetBytes("NortaNex.EvleMex"), ig = Encoding.ASCII.GetBytes("EvleMex.License.");
		internal static string ik = "NortaNex\\EvleMex", ij = "EvleMex.lic";
		static readonly string pk = "2DgRjnZ4u2xJySnTACV7JBKEAx4mCbznyuF44Ng/PPcoE7P0QLTGTbYj9lm2MVsWYMWDMy330a2XoXTA9pVFo1bkaKXpMquzS7B9KJ0nR9f/DIJMgwGBvbzz9rKfCm4VH46nxiBpga6evBx5+cOOD3QmoPUHbEMg1AqtOhv/sDJS9rXkVbAA7sRpEpYE4erRX1zr9At3MbHiIQrQV9wmfBLplBTJ56hd5+omuZHLZApT3Ezy4lszuLm8Ma7X6bAXtuV/7BDlp92browh8dW5/WPMKht+Bts6oqHPTTn/8TjGBnrw9zJcWjcxrX22/imeEejcbYelO6y4ye8OADxyzw==";

		/// <summary>
		/// qo starts and ends with the platform separator, so plain concatenation forms a full
		/// path; CreateDirectory does nothing when the folder already exists.
		/// </summary>
		internal static void jv() { Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + LicenseConstants.qo); }
		internal static void jx(string dir, string file, string text) { File.WriteAllText(Path.Combine(dir, file), text); }
		internal static string jy(string dir, string file) { return File.ReadAllText(Path.Combine(dir, file)); }
		internal static byte[] kb(string path) { return File.ReadAllBytes(path); }
		internal static bool jm() { return false; }
		internal static void ShowMessage(string text) { Console.WriteLine(text); }

		/// <summary>
		/// Flags become one '0' or '1' each, in argument order; forceTrialYes and forceExpiredTrial
		/// alone give "001001". The query branch of jj reads positions 2, 4 and 5 of this layout.
		/// </summary>
		internal static string jt(bool forceSendEmailYes, bool neverSendEmail, bool forceTrialYes, bool forceTrialNo, bool forceExpiredLicense, bool forceExpiredTrial)
		{
			string s = "";
			foreach (bool b in new[] { forceSendEmailYes, neverSendEmail, forceTrialYes, forceTrialNo, forceExpiredLicense, forceExpiredTrial })
				s += b ? "1" : "0";
			return s;
		}

		// payload of a blob whose trailing RSA-2048 SHA-256 signature verifies against pk, else null
		static byte[] Verify(byte[] blob)
		{
			// A blob needs at least one payload byte plus the 256-byte RSA-2048 signature, so 256
			// bytes or fewer is rejected.
			if (blob == null || blob.Length <= 256)
				return null;
			// The signature is the last 256 bytes: a 300-byte blob gives payload bytes 0 to 43 and
			// signature bytes 44 to 299.
			byte[] payload = new byte[blob.Length - 256], sig = new byte[256];
			Array.Copy(blob, payload, payload.Length);
			Array.Copy(blob, payload.Length, sig, 0, 256);
			using (RSA rsa = RSA.Create())
			{
				// The exponent bytes 1, 0, 1 are big-endian 65537.
				rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(pk), Exponent = new byte[] { 1, 0, 1 } });
				return rsa.VerifyData(payload, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) ? payload : null;
			}
		}

		// "name=value" lines of a verified key; empty when it does not verify
		internal static Hashtable Fields(string key)
		{
			// Invalid Base64, or a null from Verify that makes GetString throw, leaves the table
			// empty, and callers test Count as validity.
			Hashtable t = new Hashtable();
			try
			{
				foreach (string line in Encoding.UTF8.GetString(Verify(Convert.FromBase64String(key))).Split('\n'))
					if (line.IndexOf('=') > 0)
						t[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1).Trim();
			}
			catch
			{
			}
			return t;
		}

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			// A KeyLicense is returned even for an invalid stored key; only currentData depends on
			// validity.
			LicenseData data = new LicenseData();
			data.sb = LicenseHolder.GetCurrent().LoadStoredKey();
			if (Fields(data.sb).Count > 0)
				LicenseHolder.GetCurrent().currentData = data;
			return new KeyLicense(data.sb);
		}

		internal License jj(LicenseContext context, Type type, object instance, bool allowExceptions, bool register, bool query, bool validate,
			string flagsOrKey, string key, byte[] data, bool unused, bool verify, bool transform)
		{
			try
			{
				if (register)
				{
					LicenseData ld = new LicenseData();
					// Raw data bytes take precedence over the key string; an invalid key returns
					// null before anything is saved.
					ld.sb = data == null ? key : Convert.ToBase64String(data);
					if (Fields(ld.sb).Count == 0)
						return null;
					LicenseHolder.GetCurrent().SaveStoredKey(ld.sb);
					LicenseHolder.GetCurrent().currentData = ld;
					return new KeyLicense(ld.sb);
				}
				if (verify)
					return Verify(data) == null ? null : new KeyLicense("");
				if (transform)
					SignatureCodec.payload = Verify(data) ?? new byte[0];
				if (query)
				{
					MessageDialogs.statusText = LicenseHolder.GetCurrent().GetMiscConfigParams().Count > 0 ? "Registered" : "Unregistered";
					// The length check limits this to the six-flag string from jt; index 2 is
					// forceTrialYes, indexes 4 and 5 the forced-expiry flags.
					if (flagsOrKey.Length == 6 && flagsOrKey[2] == '1')
						MessageDialogs.statusText += " " + d.StringHelper.ew(13948);
					if (flagsOrKey.Length == 6 && (flagsOrKey[4] == '1' || flagsOrKey[5] == '1'))
						MessageDialogs.statusText += " " + d.StringHelper.ew(14080);
				}
				// Here flagsOrKey is treated as a Base64 key.
				if (validate && Fields(flagsOrKey).Count > 0)
					return new KeyLicense(flagsOrKey);
			}
			catch
			{
			}
			return null;
		}

		class KeyLicense : License
		{
			readonly string key;
			internal KeyLicense(string key) { this.key = key; }
			public override string LicenseKey { get { return key; } }
			public override void Dispose() { }
		}

		internal class CompletionArgs : EventArgs { }

		internal static class LicenseConstants
		{
			internal static readonly string qx = "", qm = "Software\\", qo = Path.DirectorySeparatorChar + "NortaNex" + Path.DirectorySeparatorChar;
		}

		internal class LicenseData
		{
			internal string sb = "";
			internal long rz;

			static byte[] Crypt(byte[] bytes, byte[] key, byte[] iv, bool encrypt)
			{
				using (Aes aes = Aes.Create())
				using (ICryptoTransform t = encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv))
					return t.TransformFinalBlock(bytes, 0, bytes.Length);
			}

			internal string si(byte[] key, byte[] iv)
			{
				// The plaintext is "ticks\nkey", so sd can restore both values.
				rz = DateTime.UtcNow.Ticks;
				return Convert.ToBase64String(Crypt(Encoding.UTF8.GetBytes(rz + "\n" + sb), key, iv, true));
			}

			internal void sd(string text, byte[] key, byte[] iv)
			{
				try
				{
					// Splitting into at most two parts keeps any newline inside the key; rz and sb
					// change only after decryption and parsing succeed.
					string[] p = Encoding.UTF8.GetString(Crypt(Convert.FromBase64String(text), key, iv, false)).Split(new[] { '\n' }, 2);
					string s = p[1];
					rz = long.Parse(p[0]);
					sb = s;
				}
				catch
				{
				}
			}
		}

		private partial class BigNumber
		{
			readonly BigInteger v;
			BigNumber(BigInteger v) { this.v = v; }

			internal uint[] yo
			{
				get
				{
					byte[] b = v.ToByteArray();
					uint[] w = new uint[(b.Length + 3) / 4];
					// ToByteArray is little-endian two's complement; a 5-byte value fills two
					// words, and the last word is zero-padded.
					Buffer.BlockCopy(b, 0, w, 0, b.Length);
					return w;
				}
			}

			internal uint yn
			{
				get
				{
					uint n = 1;
					// Counts 32-bit words, minimum 1: for v = 2^32, a shift by 32 leaves 1 and a
					// shift by 64 leaves 0, giving 2.
					while (v >> (int)(32 * n) > 0)
						n++;
					return n;
				}
			}

			public static BigNumber operator %(BigNumber a, BigNumber b) { return new BigNumber(a.v % b.v); }
			public static uint operator %(BigNumber a, uint b) { return (uint)(a.v % b); }
			public static BigNumber operator *(BigNumber a, BigNumber b) { return new BigNumber(a.v * b.v); }
			public static bool operator ==(BigNumber a, uint b) { return a.v == b; }
			public static bool operator !=(BigNumber a, uint b) { return a.v != b; }
			public static explicit operator BigNumber(long x) { return new BigNumber(x); }
			public override bool Equals(object o) { return o is BigNumber && ((BigNumber)o).v == v; }
			public override int GetHashCode() { return v.GetHashCode(); }

			internal static BigNumber[] zn(BigNumber a, BigNumber b)
			{
				BigInteger r;
				// DivRem truncates toward zero, so the remainder takes the sign of the dividend.
				BigInteger q = BigInteger.DivRem(a.v, b.v, out r);
				return new[] { new BigNumber(q), new BigNumber(r) };
			}

			internal sealed class ax
			{
				readonly BigInteger m;
				internal ax(BigNumber modulus) { m = modulus.v; }
				/// <summary>
				/// Adding m before the second % lifts negative remainders into [0, m): a=3, b=5,
				/// m=7 gives -2, then 5.
				/// </summary>
				internal BigNumber zb(BigNumber a, BigNumber b) { return new BigNumber(((a.v - b.v) % m + m) % m); }
			}
		}
	}
}
