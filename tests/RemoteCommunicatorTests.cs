/*
 * Tests two in-memory profile caches, the QLAccountDS and FPLSSODS communicators: adding a
 * profile, looking it up without removing it, extracting it (taking it out) only when it is
 * younger than a given number of seconds, and removing it by name. Get leaves the profile in
 * place, while Extract takes out one fresh match and drops a stale one without returning it. Each
 * test reads the cache's count first and asserts against that, so the checks still hold when the
 * cache is not empty at the start. The last FPLSSODS test adds and extracts from four threads at
 * once.
 */
using System;
using Xunit;

namespace SyraRia.Tests
{
    public class QLAccountRemoteCommunicatorTests
    {
        static QLAccountDS.CQLAccountProfile Profile(string strWebsite, string strUserID)
        {
            QLAccountDS.CQLAccountProfile objProfile = new QLAccountDS.CQLAccountProfile();
            objProfile.WebsiteName = strWebsite;
            objProfile.UserID = strUserID;
            return objProfile;
        }

        /// <summary>
        /// Two profiles are added for one site. Get finds the site without taking anything out.
        /// Extract is given a full address with a scheme, other letter case and a path, and is
        /// still expected to match "mail.example.com". It returns "alice", the later of the two,
        /// and the count falls only from iCount + 2 to iCount + 1, so "old" stays cached.
        /// </summary>
        [Fact]
        public void ExtractsTheLatestProfileOfTheRootDomainOnce()
        {
            QLAccountDS.CRemoteCommunicator objCache = new QLAccountDS.CRemoteCommunicator();
            int iCount = objCache.GetQLAccountProfileCount();
            objCache.AddQLAccountProfile(Profile("mail.example.com", "old"));
            objCache.AddQLAccountProfile(Profile("mail.example.com", "alice"));
            Assert.Equal(iCount + 2, objCache.GetQLAccountProfileCount());

            QLAccountDS.CQLAccountProfile objProfile;
            Assert.True(objCache.GetQLAccountProfile("mail.example.com", out objProfile));
            Assert.True(objCache.ExtractQLAccountProfile("https://Mail.Example.com/login", 30, out objProfile));
            Assert.Equal("alice", objProfile.UserID);
            Assert.Equal(iCount + 1, objCache.GetQLAccountProfileCount());
        }

        [Fact]
        public void DropsStaleProfilesAndRemovesByWebsite()
        {
            QLAccountDS.CRemoteCommunicator objCache = new QLAccountDS.CRemoteCommunicator();
            QLAccountDS.CQLAccountProfile objStale = Profile("stale.example.com", "bob");
            objCache.AddQLAccountProfile(objStale);
            // The profile is aged after it is added, through the same object the cache was given.
            // At 60 seconds it is past the 30-second limit passed to Extract below.
            objStale.TimeStamp = DateTime.Now.AddSeconds(-60);
            int iCount = objCache.GetQLAccountProfileCount();

            QLAccountDS.CQLAccountProfile objProfile;
            Assert.False(objCache.ExtractQLAccountProfile("stale.example.com", 30, out objProfile));
            Assert.Null(objProfile);
            // A failed Extract still shrinks the count by one, so the stale profile is expected to
            // be dropped, not kept.
            Assert.Equal(iCount - 1, objCache.GetQLAccountProfileCount());

            objCache.AddQLAccountProfile(Profile("gone.example.com", "carol"));
            Assert.True(objCache.RemoveQLAccountProfile("gone.example.com"));
            Assert.False(objCache.GetQLAccountProfile("gone.example.com", out objProfile));
        }
    }

    public class FPLSSORemoteCommunicatorTests
    {
        static FPLSSODS.CFPLSSOProfile Profile(string strItemName)
        {
            FPLSSODS.CFPLSSOProfile objProfile = new FPLSSODS.CFPLSSOProfile();
            objProfile.ItemName = strItemName;
            return objProfile;
        }

        [Fact]
        public void ExtractsAFreshProfileOnceAndDropsAStaleOne()
        {
            FPLSSODS.CRemoteCommunicator objCache = new FPLSSODS.CRemoteCommunicator();
            FPLSSODS.CFPLSSOProfile objStale = Profile("Stale");
            objCache.AddFPLSSOProfile(objStale);
            objStale.TimeStamp = DateTime.Now.AddSeconds(-60);
            objCache.AddFPLSSOProfile(Profile("Notepad"));
            int iCount = objCache.GetFPLSSOProfileCount();

            FPLSSODS.CFPLSSOProfile objProfile;
            Assert.True(objCache.GetFPLSSOProfile("Notepad", out objProfile));
            // The lowercase "notepad" matches the profile stored as "Notepad", and the returned
            // profile keeps its stored spelling.
            Assert.True(objCache.ExtractFPLSSOProfile("notepad", 30, out objProfile));
            Assert.Equal("Notepad", objProfile.ItemName);
            Assert.False(objCache.ExtractFPLSSOProfile("Notepad", 30, out objProfile));
            Assert.False(objCache.ExtractFPLSSOProfile("Stale", 30, out objProfile));
            // The count falls by two: "Notepad" was extracted and "Stale" was dropped, although
            // neither later Extract succeeded.
            Assert.Equal(iCount - 2, objCache.GetFPLSSOProfileCount());
        }

        [Fact]
        public void KeepsEveryProfileThatClientsAddAndExtractAtOnce()
        {
            FPLSSODS.CRemoteCommunicator objCache = new FPLSSODS.CRemoteCommunicator();
            int iCount = objCache.GetFPLSSOProfileCount();
            int iExtracted = 0;
            // Each of the 4 clients adds 2000 profiles under its own name and extracts on each
            // even step, 1000 times. Its own add has just put a match in place, so each extract is
            // expected to succeed: 4 × 1000 = 4000 extracted, and 8000 added − 4000 taken leaves
            // iCount + 4000. A lost update under concurrency would break either total.
            System.Threading.Tasks.Parallel.For(0, 4, iClient =>
            {
                FPLSSODS.CFPLSSOProfile objProfile;
                for (int i = 0; i < 2000; i++)
                {
                    objCache.AddFPLSSOProfile(Profile("Client" + iClient));
                    if (i % 2 == 0 && objCache.ExtractFPLSSOProfile("Client" + iClient, 30, out objProfile))
                    {
                        System.Threading.Interlocked.Increment(ref iExtracted);
                    }
                }
            });
            Assert.Equal(4000, iExtracted);
            Assert.Equal(iCount + 4000, objCache.GetFPLSSOProfileCount());
        }

        [Fact]
        public void RemovesAProfileByItemName()
        {
            FPLSSODS.CRemoteCommunicator objCache = new FPLSSODS.CRemoteCommunicator();
            objCache.AddFPLSSOProfile(Profile("Mail"));
            Assert.True(objCache.RemoveFPLSSOProfile("Mail"));
            FPLSSODS.CFPLSSOProfile objProfile;
            Assert.False(objCache.GetFPLSSOProfile("Mail", out objProfile));
            // A second removal of the same name finds nothing and returns false.
            Assert.False(objCache.RemoveFPLSSOProfile("Mail"));
        }
    }
}
