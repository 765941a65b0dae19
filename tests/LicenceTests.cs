/*
 * Checks how SimStore2020Manager decides licences and remaining days from its login data, and how
 * forced scenario ids become file paths. Each test assigns _LoginData itself, so none relies on
 * the login left by another. The expected day counts follow from offsets to DateTime.Now.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimStore.SimStore2020;
using SimStore.SimStore2020.API_Dataformat;
using Xunit;

namespace SimStore.Tests
{
    public class LicenceTests
    {
        private readonly SimStore2020Manager manager = TestEnv.Manager;
        /// <summary>
        /// The scenario's own id differs from its parent id, so the first test shows that whitelist
        /// entries match on parentId.
        /// </summary>
        private readonly ScenarioSimplified scenario = new ScenarioSimplified { _id = "s1", parentId = "p1", freeScenario = false };

        [Fact]
        public void WhitelistedAndFreeScenariosAreLicensedEvenSignedOut()
        {
            // The login carries only a whitelist and no subscription, standing for a signed-out
            // device. An entry whose validTo was never set licenses the scenario.
            manager._LoginData = new LoginData { WhitelistScenarios = new List<WhitelistScenario> { new WhitelistScenario { scenarioId = "p1" } } };
            Assert.True(manager.IsLicenseValidForScenario(scenario));

            manager._LoginData.WhitelistScenarios[0].validTo = DateTime.Now.AddDays(-1);
            Assert.False(manager.IsLicenseValidForScenario(scenario));

            // A free scenario is licensed even though its whitelist entry expired yesterday.
            scenario.freeScenario = true;
            Assert.True(manager.IsLicenseValidForScenario(scenario));
        }

        [Fact]
        public void SignedInScenariosNeedAValidSubscription()
        {
            manager._LoginData = TestEnv.User("uid-l", "l@x.test");
            Assert.True(manager.IsLicenseValidForScenario(scenario));

            // An expired subscription withdraws the licence of a scenario that is neither free nor
            // whitelisted.
            manager._LoginData.Subscription.IsExpired = true;
            Assert.False(manager.IsSubscriptionValid());
            Assert.False(manager.IsLicenseValidForScenario(scenario));

            // A Forever subscription stays valid even with an expiration date five days in the
            // past.
            manager._LoginData.Subscription = new Subscription { SubscriptionSize = SubscriptionSize.Forever, ExpirationDate = DateTime.Now.AddDays(-5) };
            Assert.True(manager.IsSubscriptionValid());
            Assert.Equal(Properties.Resources.SubscriptionText_Forever, manager.GetSubscriptionDisplayText());
        }

        [Fact]
        public void RemainingSubscriptionAndOfflineDays()
        {
            LoginData user = TestEnv.User("uid-l", "l@x.test");
            manager._LoginData = user;
            user.Subscription.ExpirationDate = DateTime.Now.AddDays(2.6);
            // An expiration 2.6 days ahead counts as 3 remaining days, so a part day counts as a
            // whole one. While the user is not offline, the offline count is null.
            Assert.Equal(3, manager.GetSubscriptionRemainingDays());
            Assert.Null(manager.GetOfflineRemainingDays());

            user.OfflineButSignedIn = true;
            user.SyncTime = DateTime.Now.AddDays(-12);
            user.Subscription.OfflineGraceExpirationDate = user.SyncTime.AddDays(30);
            // Offline, with the last sync 12 days ago and the grace ending 30 days after that
            // sync, 30 - 12 = 18 days remain.
            Assert.Equal(18, manager.GetOfflineRemainingDays());
            Assert.True(manager.IsSubscriptionValid());

            user.SyncTime = DateTime.Now.AddDays(-40);
            user.Subscription.OfflineGraceExpirationDate = user.SyncTime.AddDays(30);
            // Synced 40 days ago, the grace ended 10 days ago. The count goes down to -10 instead
            // of stopping at zero, and the subscription is invalid.
            Assert.Equal(-10, manager.GetOfflineRemainingDays());
            Assert.False(manager.IsSubscriptionValid());
        }

        [Fact]
        public void StartLinkScenariosResolveToTheirFiles()
        {
            manager._LoginData = TestEnv.User("uid-l", "l@x.test");
            var caseScenario = new ScenarioSimplified { _id = "s-case", parentId = "p2", freeScenario = true };
            caseScenario.scenarioFiles.Add(new ScenarioFile { title = "Case.scx" });
            var patientCase = new ScenarioSimplified { _id = "s-pc", parentId = "p3" };
            // A .patientcase file is not started itself; its JSON names the patient file to start.
            patientCase.scenarioFiles.Add(new ScenarioFile { title = "Ward.patientcase" });
            manager._ContentManager.Collections = new CollectionsSimplified
            {
                UserID = "uid-l",
                Collections = new List<CollectionSimplified> { new CollectionSimplified { _id = "c1", scenarios = new List<ScenarioSimplified> { caseScenario, patientCase } } }
            };
            // GetScenarioFile only gives the path, so the test creates the folder and file itself
            // for the resolution below to find content on disk.
            string scx = manager._ContentManager.GetScenarioFile(caseScenario, "Case.scx");
            Directory.CreateDirectory(Path.GetDirectoryName(scx));
            File.WriteAllText(scx, "scenario");
            string pc = manager._ContentManager.GetScenarioFile(patientCase, "Ward.patientcase");
            Directory.CreateDirectory(Path.GetDirectoryName(pc));
            File.WriteAllText(pc, "{\"patientFile\":\"Ward.patient\"}");

            manager._ForcedScenarioIDs.Clear();
            // The list is cleared first so it holds exactly these three ids. not-synced matches no
            // scenario in the collections.
            manager._ForcedScenarioIDs.AddRange(new[] { "s-case", "s-pc", "not-synced" });

            // Results keep the id order: the .scx path unchanged, the patient case resolved to
            // Ward.patient beside its .patientcase file, and the unknown id returned as it is.
            Assert.Equal(new[] { scx, Path.Combine(Path.GetDirectoryName(pc), "Ward.patient"), "not-synced" }, manager.GetForcedScenarioFiles());
            Assert.True(manager.IsLicenseValid(scx));
            // A path outside the synced content is not licensed, even with the same extension.
            Assert.False(manager.IsLicenseValid(Path.Combine(TestEnv.Root, "elsewhere.scx")));
        }
    }
}
