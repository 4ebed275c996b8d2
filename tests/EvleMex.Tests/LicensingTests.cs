/*
 * Exercises the license code with no genuine key installed: the check throws, the user count is 3
 * and status text starts with Unregistered. Keys and certificates built from random bytes must be
 * refused without changing the stored key, the stored key must survive a write and read, and
 * BuildMessage must spell its flags as digits.
 */
using System;
using System.Text;
using Encryption;
using Holders;
using MessageFormatting;
using Messaging;
using NortaNex;
using NUnit.Framework;

namespace EvleMex.Tests
{
    [TestFixture]
    public class LicensingTests
    {
        [Test]
        public void WithoutARealKeyTheLicenseCheckRefuses()
        {
            // Fully qualified because the unqualified LicenseManager below is a different class;
            // Validate throws LicenseException when it refuses, so the test continues only if it
            // grants.
            System.ComponentModel.LicenseManager.Validate(typeof(Bootstrap2.ServiceLauncher), null);

            Assert.AreEqual(Literals.ValidateLicenseFailed, Assert.Throws<ApplicationException>(LicenseManager.CheckLicense).Message);
            Assert.AreEqual(3, LicenseManager.getNumUsers());
            Assert.AreEqual("Unregistered", MessageDialogs.QueryStatus());
            StringAssert.StartsWith("Unregistered", MessageDialogs.QueryStatusWithFlags(true, true, true, false, true, true));
        }

        [Test]
        public void MadeUpKeysCertificatesAndPayloadsAreRefused()
        {
            byte[] blob = new byte[300];
            new Random(7).NextBytes(blob);
            // Seed 7 makes the bytes repeatable, and the readable Type=Full and numusers=99 text
            // at the start sits in front of random bytes.
            Encoding.UTF8.GetBytes("Type=Full\nnumusers=99\n").CopyTo(blob, 0);
            string key = Convert.ToBase64String(blob), stored = LicenseHolder.GetCurrent().LoadStoredKey();

            LicenseHolder.RegisterKey(key);
            LicenseHolder.RegisterCertificate(blob);

            Assert.AreEqual(stored, LicenseHolder.GetCurrent().LoadStoredKey());
            Assert.AreNotEqual(l.LicenseLevel.Full, LicenseHolder.GetCurrent().GetLicenseType());
            Assert.IsFalse(MessageDialogs.ValidateKey(key));
            Assert.IsFalse(SignatureCodec.VerifyPayload(blob));
            Assert.IsEmpty(SignatureCodec.TransformPayload(blob));
        }

        [Test]
        public void StoredKeyIsWrittenAndReadBack()
        {
            string stored = LicenseHolder.GetCurrent().LoadStoredKey();
            try
            {
                LicenseHolder.GetCurrent().SaveStoredKey("x");
                Assert.AreEqual("x", LicenseHolder.GetCurrent().LoadStoredKey());
            }
            finally
            {
                // finally restores the earlier key even when the assertion fails, so later tests
                // see it unchanged.
                LicenseHolder.GetCurrent().SaveStoredKey(stored);
            }
        }

        [Test]
        public void BuildMessageOrdersFlagsLikeQueryStatusWithFlags()
        {
            // One character per argument, in order, '1' for true: only the second argument is
            // true, giving "010000".
            Assert.AreEqual("010000", MessageBuilder.BuildMessage(false, true, false, false, false, false));
        }
    }
}
