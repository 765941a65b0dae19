/*
 * Holds the deserialized support material for one scenario and collects the downloadable files it
 * references. FindFileURLs walks the public properties by reflection and hands icon lists, locale
 * blocks and attachment lists to branches for each type. It then visits a fixed set of image and
 * patient attachment fields. Plain URLs go straight into DownloadItem, while asset refs go through
 * AddRefFile, which needs an APIConfig to build the URL from its base addresses. Results are
 * appended to the caller's list, and exceptions are logged rather than passed up.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SimStore.SimStore2020.API_Dataformat
{
    /// <summary>
    /// Matches a JSON object whose scenario member holds the support material.
    /// </summary>
    public class ScenarioSupportMaterialInformationContainer
    {
        public ScenarioSupportMaterialInformation scenario { get; set; }
    }

    public class ScenarioSupportMaterialInformation
    {

        /// <summary>
        /// FindFileURLs matches icon lists such as this one, simulationDevices and simulationModes
        /// by type, and downloads each non-empty iconURL as given.
        /// </summary>
        public List<SupportMaterialNamedIcon> additionalSimulationEquipment { get; set; }


        /// <summary>
        /// Every LocaleBlock property is read through LocalBlockSerializer, so its content sits
        /// under the en key, and FindFileURLs scans each one for attachment refs.
        /// </summary>
        public LocaleBlock assessmentInstruments { get; set; }


        public LocaleBlock caseConsiderations { get; set; }


        /// <summary>
        /// FindFileURLs scans lists of ReferencedAttachment for file asset refs, handling each
        /// entry in its own try block.
        /// </summary>
        public List<ReferencedAttachment> caseConsiderationsAttachments { get; set; }


        public ReferencedImage caseConsiderationsImage { get; set; }


        public LocaleString caseConsiderationsImageDescription { get; set; }


        public LocaleString caseConsiderationsImageTitle { get; set; }


        public Logo coDevOne { get; set; }


        public Reference coDeveloperOne { get; set; }


        public LocaleBlock credits { get; set; }


        public Range debriefingTime { get; set; }


        public EducationLevelFilter educationLevelFilter { get; set; }


        public LocaleBlock educationalInformation { get; set; }


        public LocaleBlock equipmentList { get; set; }


        public LocaleBlock expectedInterventions { get; set; }


        /// <summary>
        /// Not nullable here, so a missing value reads as false.
        /// </summary>
        public bool freeScenario { get; set; }


        public LocaleBlock furtherReading { get; set; }


        /// <summary>
        /// What is downloaded for each entry is the asset ref in its checksumFile, not a URL.
        /// </summary>
        public List<FileWithChecksum> guidedReflectionAttachments { get; set; }


        public LocaleBlock guidedReflectionQuestions { get; set; }


        public LocaleBlock learnerBrief { get; set; }


        public LocaleBlock learningObjectives { get; set; }


        public List<string> legalNotice { get; set; }


        public LocaleString level { get; set; }


        public LocaleString location { get; set; }


        public LocaleString name { get; set; }


        public LocaleBlock operatorInformation { get; set; }


        public LocaleBlock participants { get; set; }


        /// <summary>
        /// Visited by name after the reflection pass, because its type matches none of the types
        /// that pass handles.
        /// </summary>
        public PatientOverview patientOverview { get; set; }


        public string patientType { get; set; }


        public LocaleBlock preparationAndSetup { get; set; }


        public string publicationDate { get; set; }


        public Logo publisher { get; set; }


        public LocaleBlock releaseNotes { get; set; }


        public LocaleBlock roleInformation { get; set; }


        /// <summary>
        /// Its type is not among those the reflection pass matches, so FindFileURLs collects
        /// nothing from it.
        /// </summary>
        public List<SupportMaterialScenarioFile> scenarioFiles { get; set; }


        public ReferencedImage scenarioImage { get; set; }


        /// <summary>
        /// This and scenarioProgressionImage are full URLs passed straight to DownloadItem, so
        /// their local names carry no ref prefix.
        /// </summary>
        public string scenarioImageUrl { get; set; }


        public List<ReferencedAttachment> scenarioProgressionAttachments { get; set; }


        public string scenarioProgressionImage { get; set; }

        public LocaleString scenarioProgressionImageDescription { get; set; }

        public LocaleString scenarioProgressionImageTitle { get; set; }


        public List<SupportMaterialNamedIcon> simulationDevices { get; set; }


        public List<Reference> simulationMode { get; set; }


        public List<SupportMaterialNamedIcon> simulationModes { get; set; }


        public Range simulationTime { get; set; }


        public SupportMaterialNamedIcon simulationType { get; set; }


        public LocaleString subtitle { get; set; }

        public LocaleBlock summary { get; set; }

        /// <summary>
        /// FindFileURLs downloads the image URL of each simulator.
        /// </summary>
        public List<SupportedSimulator> supportedSimulators { get; set; }


        public LocaleString targetGroups { get; set; }


        public string versionNumber { get; set; }


        public TrainingDisciplines trainingDisciplines { get; set; }



        /// <summary>
        /// Turns an asset ref of the form prefix-name-ext into a download entry. Example:
        /// image-abc-1x1-png gives segment image- and extension .png (from image.abc.1x1.png).
        /// refFile is then abc-1x1-png, with first abc-1x1 and second png, so the URL is the image
        /// base URL combined with abc-1x1.png. The ref needs at least two dashes. file-abc leaves
        /// refFile shorter than its extension and Substring throws, which the callers' try blocks
        /// log.
        /// </summary>
        private void AddRefFile(APIConfig config, ref List<DownloadItem> list, string refString)
        {
            // Without config there are no base URLs to build from, so nothing is added.
            if (config == null) return;

            string url = config.fileBaseUrl;
            int pos = refString.IndexOf("-");
            // A ref with no dash, an empty one included, adds nothing.
            if (pos < 0) return;

            string segment = refString.Substring(0, pos + 1);
            string extension = Path.GetExtension(refString.Replace("-", "."));
            // Only the image- prefix switches to the image base URL; any other prefix keeps the
            // file base URL.
            if (segment.Equals("image-"))
            {
                url = config.imageBaseUrl;
            }


            string refFile = refString.Substring(segment.Length);

            string first = refFile.Substring(0, refFile.Length - extension.Length);
            string second = refFile.Substring(refFile.Length + 1 - extension.Length);

            refFile = first + "." + second;

            url = Path.Combine(url, refFile);

            DownloadItem dlItem = new DownloadItem(url);
            // Keeps the ref prefix in the local name, so SupportMaterial_abc-1x1.png becomes
            // SupportMaterial_image-abc-1x1.png and two refs that differ only in prefix map to
            // different files.
            dlItem.LocalFile = dlItem.LocalFile.Replace("SupportMaterial_", "SupportMaterial_" + segment);
            list.Add(dlItem);
        }

        /// <summary>
        /// Collects asset refs from item attachments and entry files in the given blocks; a null
        /// list adds nothing.
        /// </summary>
        private void FindFileURLs(APIConfig config, ref List<DownloadItem> list, List<LocaleBlock> blocks)
        {
            if (blocks != null)
            {
                foreach (LocaleBlock localeBlock in blocks)
                {
                    if (localeBlock.map != null)
                    {
                        if (localeBlock.map.Values != null)
                        {
                            // Every language list is scanned, keys starting with an underscore
                            // included, and nothing is deduplicated, so a ref found in two
                            // languages is added twice.
                            foreach (List<LocalBlockItemList> block in localeBlock.map.Values)
                            {
                                foreach (LocalBlockItemList block_item in block)
                                {

                                    if (block_item.items != null)
                                    {
                                        foreach (LocalBlockItemList.LocalBlockItem item in block_item.items)
                                        {
                                            if (config != null && item.attachment != null && item.attachment.asset != null && !string.IsNullOrEmpty(item.attachment.asset._ref))
                                            {
                                                AddRefFile(config, ref list, item.attachment.asset._ref);
                                            }
                                        }
                                    }
                                    // No config check is made here, but AddRefFile itself returns
                                    // early without config.
                                    if (block_item.file != null && block_item.file.asset != null && !string.IsNullOrEmpty(block_item.file.asset._ref))
                                    {
                                        AddRefFile(config, ref list, block_item.file.asset._ref);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends every download found in this material to list. Public instance properties are
        /// scanned by reflection and dispatched on their exact declared type; a property whose
        /// handling throws is logged and the loop moves on. Fields of other types are visited by
        /// name afterwards. Icon and image URLs are used as given, while asset refs need config.
        /// </summary>
        public void FindFileURLs(APIConfig config, ref List<DownloadItem> list)
        {
            // iterate all properties
            foreach (PropertyInfo info in typeof(ScenarioSupportMaterialInformation).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                try
                {
                    // Types are compared exactly, so only properties declared with these very
                    // types are visited.
                    if (info.PropertyType.Equals(typeof(List<SupportMaterialNamedIcon>)))
                    {
                        List<SupportMaterialNamedIcon> icons = info.GetValue(this) as List<SupportMaterialNamedIcon>;
                        if (icons != null)
                        {
                            foreach (SupportMaterialNamedIcon icon in icons)
                            {
                                if (!string.IsNullOrEmpty(icon.iconURL))
                                {
                                    list.Add(new DownloadItem(icon.iconURL));
                                }
                            }
                        }
                    }
                    else if (info.PropertyType.Equals(typeof(LocaleBlock)))
                    {
                        LocaleBlock locales = info.GetValue(this) as LocaleBlock;
                        if (locales != null)
                        {
                            // A single block is wrapped in a list so it shares the scan used for
                            // lists of blocks.
                            FindFileURLs(config, ref list, new List<LocaleBlock>() { locales });
                        }
                    }
                    else if (info.PropertyType.Equals(typeof(List<LocaleBlock>)))
                    {
                        List<LocaleBlock> blocks = info.GetValue(this) as List<LocaleBlock>;
                        FindFileURLs(config, ref list, blocks);
                    }
                    else if (info.PropertyType.Equals(typeof(List<FileWithChecksum>)))
                    {
                        List<FileWithChecksum> attachments = info.GetValue(this) as List<FileWithChecksum>;
                        if (attachments != null)
                        {
                            foreach (FileWithChecksum attachment in attachments)
                            {
                                // Without config these refs cannot become URLs, so they are
                                // skipped.
                                if (config != null && attachment.checksumFile != null && attachment.checksumFile.asset != null && !string.IsNullOrEmpty(attachment.checksumFile.asset._ref))
                                {
                                    AddRefFile(config, ref list, attachment.checksumFile.asset._ref);
                                }
                            }
                        }
                    }
                    else if (info.PropertyType.Equals(typeof(List<ReferencedAttachment>)))
                    {
                        List<ReferencedAttachment> attachments = info.GetValue(this) as List<ReferencedAttachment>;
                        if (attachments != null)
                        {
                            foreach (ReferencedAttachment attachment in attachments)
                            {
                                // A failing attachment is logged on its own, so the remaining
                                // attachments in the list are still processed.
                                try
                                {
                                    if (config != null && attachment.file != null && attachment.file.asset != null && !string.IsNullOrEmpty(attachment.file.asset._ref))
                                    {
                                        AddRefFile(config, ref list, attachment.file.asset._ref);

                                    }
                                }
                                catch ( Exception x)
                                {
                                    Log.Error(x, "Error when handling referenced attachment");
                                }


                               
                            }
                        }
                    }
                }
                catch(Exception x)
                {
                    Log.Error(x, "Error when iterating properties");
                }
            }


            // These fields share one try block, so an exception, such as an unparsable URL in
            // DownloadItem, skips every later field in the block.
            try
            {
                if (!string.IsNullOrEmpty(scenarioImageUrl))
                {
                    list.Add(new DownloadItem(scenarioImageUrl));
                }

                if (!string.IsNullOrEmpty(scenarioProgressionImage))
                {
                    list.Add(new DownloadItem(scenarioProgressionImage));
                }


                if (coDevOne != null)
                {
                    if (!string.IsNullOrEmpty(coDevOne.logo))
                    {
                        list.Add(new DownloadItem(coDevOne.logo));
                    }
                }

                if (supportedSimulators != null)
                {
                    foreach (SupportedSimulator sim in supportedSimulators)
                    {
                        if (!string.IsNullOrEmpty(sim.image))
                        {
                            list.Add(new DownloadItem(sim.image));
                        }
                    }
                }


                if (patientOverview != null)
                {
                    if (patientOverview.patientPicture != null)
                    {
                        // A direct URL takes priority; the asset ref is used only when url is
                        // empty.
                        if (!string.IsNullOrEmpty(patientOverview.patientPicture.url))
                        {
                            list.Add(new DownloadItem(patientOverview.patientPicture.url));
                        }
                        else if (config != null && patientOverview.patientPicture.asset != null && patientOverview.patientPicture.asset._ref != null)
                        {
                            AddRefFile(config, ref list, patientOverview.patientPicture.asset._ref);
                        }
                    }


                    // The four attachment groups need config because their files are known only by
                    // asset ref.
                    if (config != null && patientOverview.medicalHistory != null && patientOverview.medicalHistory.attachments != null)
                    {
                        foreach (ReferencedAttachmentFile attachment in patientOverview.medicalHistory.attachments)
                        {
                            // Only null is checked here; an empty ref reaches AddRefFile and adds
                            // nothing there, because it has no dash.
                            if (attachment.asset != null && attachment.asset._ref != null)
                            {
                                AddRefFile(config, ref list, attachment.asset._ref);
                            }
                        }
                    }

                    if (config != null && patientOverview.diagnostics != null && patientOverview.diagnostics.attachments != null)
                    {
                        foreach (ReferencedAttachmentFile attachment in patientOverview.diagnostics.attachments)
                        {
                            if (attachment.asset != null && !string.IsNullOrEmpty(attachment.asset._ref))
                            {
                                AddRefFile(config, ref list, attachment.asset._ref);
                            }
                        }
                    }

                    if (config != null && patientOverview.clinicalFindings != null && patientOverview.clinicalFindings.attachments != null)
                    {
                        foreach (ReferencedAttachmentFile attachment in patientOverview.clinicalFindings.attachments)
                        {
                            if (attachment.asset != null && !string.IsNullOrEmpty(attachment.asset._ref))
                            {
                                AddRefFile(config, ref list, attachment.asset._ref);
                            }
                        }
                    }

                    if (config != null && patientOverview.providersOrders != null && patientOverview.providersOrders.attachments != null)
                    {
                        foreach (ReferencedAttachmentFile attachment in patientOverview.providersOrders.attachments)
                        {
                            if (attachment.asset != null && !string.IsNullOrEmpty(attachment.asset._ref))
                            {
                                AddRefFile(config, ref list, attachment.asset._ref);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error when managing support material download");
            }
        }
    }
}
