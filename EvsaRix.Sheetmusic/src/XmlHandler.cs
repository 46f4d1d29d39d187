/*
 * Splits a MusicXML score-partwise document into single-line tracks and lets a caller assemble
 * named parts from them. After setMusicSheet loads the source, CountCurrentStaves detaches parts
 * with more than one staff as accompaniment and counts the tracks each remaining part needs, one
 * plus one per stacked chord note. GenerateAutoMappedXml then fans each measure out across that
 * part's tracks, so each chord tone gets its own track, and writes the tracks into exportDocument
 * as parts P1, P2 and so on. Callers name a part with setPartName, copy a track under that name
 * with MapPart, swap in measures and edit tempos or rests. ExportXmlDocAsString then prunes
 * unnamed parts unless automap is set, re-appends the accompaniment and returns the text, and each
 * step relies on fields filled by the steps before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Linq;

namespace EvsaRix.Sheetmusic
{
    public class XmlHandler
    {
        /// <summary>
        /// Source score, edited in place: CountCurrentStaves detaches the accompaniment parts and
        /// SplitXmlParts strips chord elements from the notes it splits.
        /// </summary>
        XmlDocument musicSheet = new XmlDocument();
        /// <summary>
        /// Generated score that all later public calls read and edit; GenerateAutoMappedXml
        /// replaces it as a whole.
        /// </summary>
        XmlDocument exportDocument = new XmlDocument();

        /// <summary>
        /// One list per track, indexed across all parts: each holds shallow measure copies, each
        /// followed by the nodes that belong in that measure, and CreatePartsFromMap rebuilds parts
        /// from this flat sequence.
        /// </summary>
        ArrayList[] containerArray;
        /// <summary>
        /// Per track, the slur notations recorded while splitting, each tied to the position in
        /// that track's containerArray list where the slurred node was added.
        /// </summary>
        ArrayList[] notationContainerArray;

        /// <summary>
        /// Boxed track count for each non-accompaniment part, in document order; nothing here
        /// clears it, so each CountCurrentStaves call appends another set of entries.
        /// </summary>
        ArrayList tracksPerPart = new ArrayList();

        int newTrackCounter;
        /// <summary>
        /// Index into tracksPerPart of the part being split; it starts at zero, advances once per
        /// part and is not reset by any method here.
        /// </summary>
        int originalTrackCounter;
        /// <summary>
        /// Sum of tracksPerPart; it sizes the three per-track arrays.
        /// </summary>
        int total_tracks;

        /// <summary>
        /// Per track, the measure numbers (as attribute strings) in which a chord split happened;
        /// only the first track of each part is filled while splitting, and FillSectionsContainer
        /// makes that part's other tracks share the list.
        /// </summary>
        ArrayList[] sectionsArray;

        /// <summary>
        /// Multi-staff part elements detached from musicSheet, appended again on export.
        /// </summary>
        ArrayList accompanimentParts = new ArrayList();
        /// <summary>
        /// score-part entries detached from part-list for those parts, stored in the order the
        /// parts were processed so InsertAccompaniment can pair the two lists by position.
        /// </summary>
        ArrayList accompanimentPartsList = new ArrayList();

        XmlNode accompPartsList;
        XmlNode accompPart;
         
        /// <summary>
        /// Target of MapPart, IDontSingHere and ReplaceNodeInPart; it is also used as the id of the
        /// named part.
        /// </summary>
        string currentPartName;
        /// <summary>
        /// Every name given to setPartName, duplicates included; a non-automap export removes any
        /// part or score-part whose id is not in this list.
        /// </summary>
        ArrayList partNames = new ArrayList();

        public XmlHandler()
        {

        }

        /// <summary>
        /// Loads the source with DTD processing ignored and no validation, so a DOCTYPE does not
        /// have to be resolved; on malformed XML only the message is written to the console and
        /// nothing is rethrown.
        /// </summary>
        public void setMusicSheet(string XMLString)
        {
            try
            {
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                xmlReaderSettings.ValidationType = ValidationType.None;

                XmlReader reader = XmlReader.Create(new StringReader(XMLString), xmlReaderSettings);
                musicSheet.Load(reader);
            }
            catch (XmlException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Moves each part that declares staves above 1 out of xmlDoc into accompanimentParts, and
        /// for each removed part takes its score-part out of part-list through
        /// RemoveAccompanimentPartsList. Only part, measure, attributes and staves are inspected,
        /// so staves 2 in the attributes of any single measure marks the whole part.
        /// </summary>
        private void RemoveAccompaniment(XmlDocument xmlDoc)
        {
            int total_staves = 0;

            foreach (XmlNode node in xmlDoc.DocumentElement)
            {
                if (node.Name == "part")
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        foreach (XmlNode grandChild in child.ChildNodes)
                        {
                            if (grandChild.Name == "attributes")
                            {
                                foreach (XmlNode greatGrandChild in grandChild.ChildNodes)
                                {
                                    if (greatGrandChild.Name == "staves")
                                    {
                                        // Convert.ToInt16 throws on non-numeric text; nothing
                                        // catches it here, so CountCurrentStaves returns 0.
                                        if (Convert.ToInt16(greatGrandChild.InnerText) > 1)
                                        {
                                            total_staves++;
                                            accompanimentParts.Add(node);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (accompanimentParts.Count > 0) //We have accompaniment staff to remove!
            {
                try
                {
                    for (int i = 0; i < accompanimentParts.Count; i++)
                    {
                        // The node keeps its attributes after being detached, so its id can still
                        // be read below to find its part-list entry.
                        xmlDoc.DocumentElement.RemoveChild((XmlNode)accompanimentParts[i]);
                        //Catch their attributes.

                        for (int j = 0; j < ((XmlNode)accompanimentParts[i]).Attributes.Count; j++)
                        {
                            if (((XmlNode)accompanimentParts[i]).Attributes[j].Name == "id")
                            {
                                RemoveAccompanimentPartsList(((XmlNode)accompanimentParts[i]).Attributes[j].Value, xmlDoc);
                            }
                        }
                    }
                }
                catch (Exception e) { };                
            }
        }

        public ArrayList getTracksPerPart()
        {
            try
            {
                return tracksPerPart;
            }
            catch (Exception e) { return new ArrayList(); }
        }

        /// <summary>
        /// Detaches each part-list child whose id equals partID and keeps it in
        /// accompanimentPartsList for InsertAccompaniment.
        /// </summary>
        private void RemoveAccompanimentPartsList(string partID, XmlDocument xmlDoc)
        {
            foreach (XmlNode node in xmlDoc.DocumentElement)
            {
                if (node.Name == "part-list")
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        for (int i = 0; i < child.Attributes.Count; i++)
                        {
                            if (child.Attributes[i].Name == "id" && child.Attributes[i].Value == partID)
                            {
                                accompanimentPartsList.Add(child);
                                node.RemoveChild(child);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Must run after setMusicSheet and before GenerateAutoMappedXml: it detaches the
        /// accompaniment, then fills tracksPerPart and total_tracks, which size and drive the
        /// split. Any exception, such as a non-numeric staves value, returns 0.
        /// </summary>
        public int CountCurrentStaves()
        {
            try 
            {            
            XmlElement root = musicSheet.DocumentElement;
            RemoveAccompaniment(musicSheet);
            // Queried after the removal, so the detached multi-staff parts are not counted.
            XmlNodeList nodeList = root.GetElementsByTagName("part");
            
            return ObtainTrackCount(nodeList);
            }
            catch (Exception e) { return 0; }
        }

        /// <summary>
        /// A part needs one track per note in its longest run of consecutive chord notes, plus one
        /// for the note that opens the chord. For example, a measure with note, chord, chord, note
        /// has a run of 2 and needs 3 tracks, while a part with no chords gets 1. The run restarts
        /// at each measure and at each non-chord note, but not at non-note children such as backup.
        /// </summary>
        private int ObtainTrackCount(XmlNodeList list)
        {
            try
            {

                int maxValue = 0;
                int tempMaxValue = 0;
                bool isChord = false;
                // Reset here, but the sum below covers every entry in tracksPerPart, including
                // entries added by an earlier call.
                total_tracks = 0;

                foreach (XmlNode child in list)
                {
                    maxValue = 0;
                    foreach (XmlNode xn in child.ChildNodes)
                    {
                        if (xn.Name == "measure")
                        {
                            tempMaxValue = 0;
                            foreach (XmlNode c in xn.ChildNodes)
                            {
                                if (c.Name == "note")
                                {
                                    isChord = false;

                                    foreach (XmlNode x in c.ChildNodes)
                                    {
                                        if (x.Name == "chord")
                                        {
                                            isChord = true;
                                        }
                                    }

                                    if (isChord == true)
                                    {
                                        tempMaxValue++;
                                    }
                                    else
                                    {
                                        tempMaxValue = 0;
                                    }
                                }

                                // Checked after every child, so the highest value survives when
                                // the run is later reset.
                                if (tempMaxValue > maxValue)
                                {
                                    maxValue = tempMaxValue;
                                }
                            }
                        }
                    }
                    // For example, runs of 2 and 0 in two measures give maxValue 2, stored as 3
                    // tracks.
                    tracksPerPart.Add(maxValue + 1);
                }

                // For example, tracksPerPart [3, 1] gives total_tracks 4.
                for (int i = 0; i < tracksPerPart.Count; i++)
                {
                    total_tracks += Convert.ToInt16(tracksPerPart[i]);
                }

                return total_tracks;
            }
            catch
            {
                // Returns what was summed before the failure, which is 0 if the summing loop never
                // ran.
                return total_tracks;
            }
        }
                
        /// <summary>
        /// Builds a fresh score-partwise document: part-list is expanded to one score-part per
        /// track, each part is fanned out into containerArray, other top-level elements are copied
        /// as they are, and the tracks are then appended as parts. The result replaces
        /// exportDocument.
        /// </summary>
        public void GenerateAutoMappedXml()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<score-partwise/>");
            XmlNode importedNode;

            int startPoint = 0;

            try
            {
                CreateContainerArray();
                            
                foreach (XmlNode node in musicSheet.DocumentElement)
                {
                    if (node.Name == "part-list")
                    {
                        CreatePartsList(xmlDoc, node);
                    }
                    else if (node.Name == "part")
                    {
                        SplitXmlParts(xmlDoc, node, startPoint);
                        // Moves the global track offset past this part; with tracksPerPart [3, 1]
                        // the first part fills tracks 0 to 2 and the second fills track 3.
                        // SplitXmlParts reads tracksPerPart[originalTrackCounter], so the counter
                        // may only advance after it returns.
                        startPoint += (int) tracksPerPart[originalTrackCounter];

                        originalTrackCounter++;
                    }
                    else
                    {                        
                        // Any other top-level element is copied unchanged and ends up ahead of the
                        // generated parts.
                        importedNode = xmlDoc.ImportNode(node, true);
                        xmlDoc.DocumentElement.AppendChild(importedNode);

                    }
                }
            }
            catch (Exception e)
            {
            }

            // Runs even if the loop threw, so tracks filled up to that point are still emitted;
            // slurs are restored before CreatePartsFromMap copies the container nodes into parts.
            ConsolidateNotationsAndNoteMatrix(xmlDoc);
            CreatePartsFromMap(xmlDoc);

            exportDocument = xmlDoc;                        
        }

        /// <summary>
        /// Turns each track's flat list into a part with id P1, P2 and so on, matching the ids
        /// CreatePartsList assigns: a measure node opens a new measure, and every other node goes
        /// into the measure opened last. Track index 2, for example, becomes part P3.
        /// </summary>
        private void CreatePartsFromMap(XmlDocument xmlDoc)
        {
            XmlElement partNode = xmlDoc.CreateElement("part");
            XmlElement measureNode = xmlDoc.CreateElement("measure");
            XmlNode xn;

            for (int i = 0; i < containerArray.Count(); i++)
            {
                measureNode = xmlDoc.CreateElement("measure");
                partNode = xmlDoc.CreateElement("part");
                partNode.SetAttribute("id", "P" + (i + 1).ToString());

                for (int j = 0; j < containerArray[i].Count; j++)
                {
                    // The container nodes already belong to xmlDoc, so ImportNode yields a deep
                    // copy here.
                    xn = xmlDoc.ImportNode((XmlNode)containerArray[i][j], true);
                    if (xn.Name == "measure")
                    {
                        measureNode = (XmlElement)xn;
                        partNode.AppendChild(measureNode);
                    }
                    else
                    {
                        measureNode.AppendChild(xn);
                    }
                }             
                
                xmlDoc.DocumentElement.AppendChild(partNode);
            }
        }
        /// <summary>
        /// Replaces each score-part with as many copies as its part has tracks, numbered P1 upward
        /// across the whole list and renamed Part n. With tracksPerPart [3, 1], two score-parts
        /// become P1, P2, P3 from the first and P4 from the second. Children other than score-part
        /// are not carried over.
        /// </summary>
        private void CreatePartsList(XmlDocument xmlDoc, XmlNode partNode)
        {
            XmlElement partListNode = xmlDoc.CreateElement("part-list");
            XmlNode importedNode;

            // Local counter, separate from the field of the same name.
            int originalTrackCounter = 0;
            int globalCounter = 0;

            foreach (XmlNode xn in partNode.ChildNodes)
            {
                if (xn.Name == "score-part")
                {
                    // score-parts beyond the counted parts are not copied, but the counter still
                    // advances past them.
                    if (originalTrackCounter < tracksPerPart.Count)
                    {
                        for (int i = 0; i < (int)tracksPerPart[originalTrackCounter]; i++)
                        {
                            importedNode = xmlDoc.ImportNode(xn, true);
                            globalCounter++;
                            // Expects the id to be the first attribute of score-part.
                            importedNode.Attributes[0].Value = "P" + globalCounter.ToString(); // Rewrite to delineate parts for mapping. AKA, Piano with more tracks.

                            foreach (XmlNode child in importedNode.ChildNodes)
                            {
                                if (child.Name == "part-name")
                                {
                                    child.InnerText = "Part " + globalCounter.ToString();
                                }
                            }
                            partListNode.AppendChild(importedNode);
                        }
                    }
                    originalTrackCounter++;
                }
            }

            xmlDoc.DocumentElement.AppendChild(partListNode);
        }

        private void XmlWrite(XmlDocument xmlDoc)
        {
            XmlTextWriter xmlTextWriter = new XmlTextWriter(Console.Out);
            xmlTextWriter.Formatting = Formatting.Indented;
            xmlDoc.WriteTo(xmlTextWriter);
            xmlTextWriter.Flush();
            Console.WriteLine();
        }

        //CONTAINER ARRAYS
        //CONTAINER ARRAYS
        //CONTAINER ARRAYS
        private void CreateContainerArray()
        {
            // Sized from total_tracks, so CountCurrentStaves has to run first.
            notationContainerArray = new ArrayList[total_tracks];
            containerArray = new ArrayList[total_tracks];
            sectionsArray = new ArrayList[total_tracks];

            for (int i = 0; i < total_tracks; i++)
            {
                containerArray[i] = new ArrayList();
                notationContainerArray[i] = new ArrayList();
                sectionsArray[i] = new ArrayList();
            }            
        }
        
        /// <summary>
        /// Fans one part out over its tracks, from loopStartPoint to loopStartPoint +
        /// tracksPerPart[originalTrackCounter] - 1. Each measure gets a shallow copy in every
        /// track, and ordinary notes and other elements are copied to every track. Each chord note
        /// overwrites, in the tracks from its place in the chord upward, the copy just added there.
        /// After a backup, the secondary voice is collected separately until its durations use up
        /// the backup duration.
        /// </summary>
        private void SplitXmlParts(XmlDocument xmlDoc, XmlNode partNode, int loopStartPoint)
        {
            try
            {
                XmlNode importedNode;
                XmlNode notationNode = null;

                NotationStructure notationStruct;

                // Voice state belongs to the whole part, not to one measure, so it carries across
                // measures until number reaches exactly zero.
                bool prime_voice = true;
                // Backup duration not yet used by the secondary voice; it is set from the backup
                // element and reduced by each following non-chord note.
                int number = 0;

                ArrayList temporaryNoteArray = new ArrayList();

                foreach (XmlNode child in partNode.ChildNodes)
                {
                    //IMPORT MEASURE NODES; 1 FOR EVERY TRACK.
                    for (int j = loopStartPoint; j < loopStartPoint + (int)tracksPerPart[originalTrackCounter]; j++)
                    {
                        // Shallow import: the measure element and its attributes without children;
                        // the children are added one by one below.
                        importedNode = xmlDoc.ImportNode(child, false);
                        containerArray[j].Add(importedNode);
                    }

                    // Position of the current note within its chord; each non-chord note of the
                    // primary voice resets it.
                    int instance = 0;

                    foreach (XmlNode grandChild in child.ChildNodes)
                    {
                        if (isChordNote(grandChild) && prime_voice) // If a note belongs to a chord but is within prime voice
                        {
                            // With three tracks from 0: note A is copied to tracks 0 to 2; the
                            // first chord note B sets instance 1 and replaces A in tracks 1 and 2;
                            // the next chord note C sets instance 2 and replaces B in track 2,
                            // leaving A, B, C. With a two-note chord, the third track keeps a
                            // second copy of B.
                            instance++; // Denotes the number of voices we require, split by track

                            for (int i = loopStartPoint + instance; i < loopStartPoint + (int)tracksPerPart[originalTrackCounter]; i++) // loops through each track for a measure - if we are over the current part threshold, then we are done for that measure.
                            {
                                // Removing and then adding keeps the same list index, which lets
                                // ConsolidateNotationsAndNoteMatrix find the replaced note through
                                // its recorded slur index.
                                containerArray[i].RemoveAt(containerArray[i].Count - 1); // Note node has been imported

                                foreach (XmlNode child2 in grandChild.ChildNodes)
                                {
                                    if (child2.Name == "chord")
                                    {
                                        XmlNode parentNode = grandChild.ParentNode;

                                        for (int k = 0; k < parentNode.Attributes.Count; k++) // Get our number
                                        {
                                            // The measure number goes only into the first track of
                                            // the part, and each distinct number is stored once.
                                            if (parentNode.Attributes[k].Name == "number" && !sectionsArray[loopStartPoint].Contains(parentNode.Attributes[k].Value))
                                            {
                                                sectionsArray[loopStartPoint].Add(parentNode.Attributes[k].Value);
                                            }
                                        }

                                        // This edits the source note in musicSheet, so later
                                        // passes of the loop no longer find a chord element and
                                        // the copies added below carry none.
                                        grandChild.RemoveChild(child2);
                                        break;
                                    }
                                }

                                importedNode = xmlDoc.ImportNode(RemoveChordNode(grandChild), true);


                                containerArray[i].Add(importedNode);

                            }
                        }
                        else if (!prime_voice)
                        {
                            if (!isChordNote(grandChild))
                            {
                                // Chord notes share the time of the note before them, so only
                                // non-chord notes use up the backup duration; a node without a
                                // duration counts as 0.
                                number -= GetNoteDuration(grandChild);
                            }

                            // Example: backup 4, then notes of 2 and 2: number goes 4, 2, 0, both
                            // notes are collected, and the second one triggers the merge below. A
                            // note that takes number below 0 is not collected.
                            if (number >= 0)
                            {
                                temporaryNoteArray.Add(grandChild);
                            }

                            if (number == 0)
                            {
                                // Drops from each upper track as many trailing entries as nodes
                                // were collected, then appends a copy of the first collected node
                                // only; track loopStartPoint keeps the primary voice unchanged.
                                for (int i = 0; i < temporaryNoteArray.Count; i++)
                                {
                                    for (int j = loopStartPoint + 1; j < loopStartPoint + (int)tracksPerPart[originalTrackCounter]; j++) // loops through each track for a measure - if we are over the current part threshold, then we are done for that measure.
                                    {                                        
                                        containerArray[j].RemoveAt(containerArray[j].Count - 1); // Note node has been imported
                                    }
                                }

                                for (int i = loopStartPoint + 1; i < loopStartPoint + (int)tracksPerPart[originalTrackCounter]; i++)
                                {
                                    containerArray[i].Add(xmlDoc.ImportNode((XmlNode)temporaryNoteArray[0], true));
                                }

                                prime_voice = true;
                                temporaryNoteArray.Clear();
                            }
                        }
                        else
                        {
                            if (isBackupNote(grandChild))
                            {
                                // Nodes after a backup are not copied to any track until the
                                // collected secondary voice is merged.
                                prime_voice = false;

                                try
                                {
                                    for (int i = 0; i < grandChild.ChildNodes.Count; i++)
                                    {
                                        if (grandChild.ChildNodes[i].Name == "duration")
                                        {
                                            // A duration that does not parse leaves number at its
                                            // previous value, because the exception is swallowed.
                                            number = Convert.ToInt16(grandChild.ChildNodes[i].InnerText);
                                        }
                                    }
                                }
                                catch (Exception e) { };
                            }
                            else if (prime_voice)
                            {
                                // A non-chord note ends any chord, so the next chord note starts
                                // again at track loopStartPoint + 1.
                                instance = 0;

                                for (int i = loopStartPoint; i < loopStartPoint + (int)tracksPerPart[originalTrackCounter]; i++) // loops through each track for a measure - if we are over the current part threshold, then we are done for that measure.
                                {
                                    containerArray[i].Add(xmlDoc.ImportNode(grandChild, true));

                                    // Records the slurred node's index in this track, so the
                                    // notations can be restored if a chord note later takes its
                                    // place.
                                    if (HasSlur(grandChild))
                                    {
                                        notationNode = ReturnSlur(grandChild);

                                        notationStruct = new NotationStructure(containerArray[i].Count - 1, notationNode);
                                        notationContainerArray[i].Add(notationStruct);
                                    }
                                }                                
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the rest of this part, but what was already added to the
                // containers stays.
                Console.WriteLine(e.Message);
            }
        }
        
        /// <summary>
        /// Returns the first duration child as an integer, or 0 when there is none or its text does
        /// not parse.
        /// </summary>
        private int GetNoteDuration(XmlNode noteNode)
        {
            try
            {
                for (int i = 0; i < noteNode.ChildNodes.Count; i++)
                {
                    if (noteNode.ChildNodes[i].Name == "duration")
                    {
                        return Convert.ToInt16(noteNode.ChildNodes[i].InnerText);
                    }
                }
                return 0;
            }
            catch (Exception e) { return 0; }
        }

        /// <summary>
        /// Before GenerateAutoMappedXml has created sectionsArray, this returns null; any exception
        /// also returns null.
        /// </summary>
        public ArrayList[] getSections()
        {
            try
            {
                FillSectionsContainer();

                return sectionsArray;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Makes each later track of a part refer to the first track's list, sharing one reference
        /// rather than a copy. With tracksPerPart [3, 1], entries 1 and 2 point to entry 0, and the
        /// counter then jumps to 3, whose part has a single track.
        /// </summary>
        private void FillSectionsContainer()
        {
            int counter = 0;
            for (int i = 0; i < tracksPerPart.Count; i++)
            {
                for (int j = 1; j < (int)tracksPerPart[i]; j++)
                {
                    sectionsArray[counter + j] = sectionsArray[counter + (j - 1)];
                }

                counter = counter + (int)tracksPerPart[i];
            }
        }

        /// <summary>
        /// Restores slurs lost to chord splitting: when the node at a recorded index has no slur,
        /// for example because chord note B replaced slurred note A in track 1, B gets a copy of
        /// A's notations element. Entries whose index is past the end of the list are skipped.
        /// </summary>
        private void ConsolidateNotationsAndNoteMatrix(XmlDocument xmlDoc)
        {
            for (int i = 0; i < notationContainerArray.Count(); i++)
            {
                for (int j = 0; j < notationContainerArray[i].Count; j++)
                {
                    NotationStructure n = (NotationStructure)notationContainerArray[i][j];
                    if (n.getIndex() < containerArray[i].Count && !HasSlur((XmlNode)containerArray[i][n.getIndex()]))
                    {
                        ((XmlNode)containerArray[i][n.getIndex()]).AppendChild(xmlDoc.ImportNode(n.getNotationNode(), true));
                    }
                }
            }            
        }

        /// <summary>
        /// Removes chord children from the given note itself, not from a copy, and returns the same
        /// node.
        /// </summary>
        private XmlNode RemoveChordNode(XmlNode noteNode)
        {
            XmlNode returnNode = noteNode;

            try
            {
                foreach (XmlNode child in returnNode.ChildNodes)
                {
                    if (child.Name == "chord")
                    {
                        returnNode.RemoveChild(child);
                    }
                }
                return returnNode;
            }
            catch (Exception e) { return returnNode; }
        }

        private bool HasSlur(XmlNode noteNode)
        {
            try
            {
                foreach (XmlNode child in noteNode.ChildNodes)
                {
                    if (child.Name == "notations")
                    {
                        foreach (XmlNode grandChild in child.ChildNodes)
                        {
                            if (grandChild.Name == "slur")
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception e) { return false; }
        }

        /// <summary>
        /// Returns the whole notations element that holds the slur, so any other notation children
        /// in it are carried along when it is reattached.
        /// </summary>
        private XmlNode ReturnSlur(XmlNode noteNode)
        {            
            try
            {
                foreach (XmlNode child in noteNode.ChildNodes)
                {
                    if (child.Name == "notations")
                    {
                        foreach (XmlNode grandChild in child.ChildNodes)
                        {
                            if (grandChild.Name == "slur")
                            {
                                return child;
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception e) { return null; }
        }

        /// <summary>
        /// True when the note has a chord child, which marks it as sounding together with the note
        /// before it.
        /// </summary>
        private bool isChordNote(XmlNode noteNode)
        {
            try
            {
                foreach (XmlNode child in noteNode.ChildNodes)
                {
                    if (child.Name == "chord")
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e) { return false; }
        }

        private bool isBackupNote(XmlNode noteNode)
        {
            try
            {
                if (noteNode.Name == "backup")
                {
                    return true;
                }
                return false;
            }
            catch (Exception e) { return false; }
        }

        //PART NAMING.
        //PART NAMING.
        //PART NAMING.
        public void setPartName(string name)
        {
            try
            {
                // Sets the target for later MapPart, IDontSingHere and ReplaceNodeInPart calls,
                // and records the name so that export keeps that part.
                currentPartName = name;
                partNames.Add(currentPartName);
            }
            catch (Exception e) { };
        }

        /// <summary>
        /// With isInitial, adds a score-part copied from the first part-list child and renamed
        /// currentPartName, plus a copy of the PartNumber-th part (counted from 0 over all part
        /// elements in order) under that id. Otherwise copies measure MeasureNumber from the
        /// PartNumber-th part into the currentPartName part, replacing its measure with the same
        /// number. Named copies are appended after the generated parts, so they do not shift the
        /// PartNumber of P1 to Pn.
        /// </summary>
        public void MapPart(int MeasureNumber, int PartNumber, bool isInitial = true)
        {
            int foundIndex = 0;

            if (!isInitial)
            {
                XmlNode nodeToImport = this.exportDocument.DocumentElement;

                foreach (XmlNode node in exportDocument.DocumentElement)
                {                    
                    if (node.Name == "part")
                    {
                        //if multiple parts.
                        if (PartNumber == foundIndex)
                        {
                            foreach (XmlNode child in node.ChildNodes)
                            {
                                for (int i = 0; i < child.Attributes.Count; i++)
                                {
                                    // Numbers are compared as text: 12 matches a number attribute
                                    // of 12 but not 012 or 12a.
                                    if (child.Attributes[i].Name == "number" && child.Attributes[i].Value == MeasureNumber.ToString())
                                    {
                                        // Importing into the same document makes a deep copy and
                                        // leaves the source measure in place.
                                        nodeToImport = this.exportDocument.ImportNode(child, true);
                                    }
                                }
                            }
                        }

                        foundIndex++;
                    }                                       
                }

                ReplaceNodeInPart(nodeToImport, MeasureNumber);                
                return;
            }

            if (isInitial)
            {
                foreach (XmlNode node in exportDocument.DocumentElement)
                {
                    if (node.Name == "part-list")
                    {
                        // The first part-list child serves as the template, so it has to be a
                        // score-part with id as its first attribute.
                        XmlNode importedNode = exportDocument.ImportNode(node.ChildNodes[0], true);
                        importedNode.Attributes[0].Value = currentPartName;

                        foreach (XmlNode child in importedNode.ChildNodes)
                        {
                            if (child.Name == "part-name")
                            {
                                child.InnerText = currentPartName;
                            }
                        }

                        node.AppendChild(importedNode);
                    }
                }

                foreach (XmlNode node in exportDocument.DocumentElement)
                {
                    if (node.Name == "part")
                    {
                        if (PartNumber == foundIndex)
                        {
                            XmlNode importedNode = exportDocument.ImportNode(node, true);
                            importedNode.Attributes[0].Value = currentPartName;

                            exportDocument.DocumentElement.AppendChild(importedNode);
                            // Returns at the first match, so the copy just appended is never
                            // visited as a part.
                            return;
                        }

                        foundIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// In each part's measure with the matching number, replaces each existing metronome under
        /// direction/direction-type. If none has been replaced in that part yet, a metronome is
        /// appended to the direction-type instead. A measure with no direction-type at all gets a
        /// new direction inserted before its first note.
        /// </summary>
        public void InsertTempo(int measure, string tempo)
        {
            bool success = false;
            bool typeCreated = false;

            foreach (XmlNode node in this.exportDocument.DocumentElement)
            {
                if (node.Name == "part")
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        for (int i = 0; i < child.Attributes.Count; i++)
                        {
                            if (child.Attributes[i].Name == "number" && child.Attributes[i].Value == measure.ToString())
                            {
                                foreach (XmlNode grandChild in child.ChildNodes)
                                {
                                    if (grandChild.Name == "direction")
                                    {
                                        foreach (XmlNode greatGrandChild in grandChild.ChildNodes)
                                        {
                                            if (greatGrandChild.Name == "direction-type")
                                            {
                                                foreach (XmlNode greatGreatGrandChild in greatGrandChild.ChildNodes)
                                                {
                                                    if (greatGreatGrandChild.Name == "metronome")
                                                    {
                                                        XmlNode node4 = CreateTempoNode(tempo);

                                                        greatGrandChild.ReplaceChild(node4, greatGreatGrandChild);
                                                        // typeCreated stops later direction-types in the
                                                        // same part from also getting an appended metronome.
                                                        typeCreated = true;
                                                        success = true;                                             
                                                    }
                                                }
                                                if(!typeCreated)
                                                {
                                                    XmlNode node4 = CreateTempoNode(tempo);

                                                    greatGrandChild.AppendChild(node4);
                                                    success = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                // A measure holding attributes and then notes gets the new
                                // direction between them; with no note child, counter stays 0 and
                                // it goes before the first child, and an empty measure yields a
                                // null reference child, so InsertBefore appends it.
                                if (!success)
                                {
                                    int counter = 0;

                                    XmlNode node4 = CreateTempoNode(tempo);

                                    XmlNode direction = exportDocument.CreateElement("direction");
                                    XmlNode directionType = exportDocument.CreateElement("direction-type");

                                    direction.AppendChild(directionType);
                                    directionType.AppendChild(node4);

                                    for (int j = 0; j < child.ChildNodes.Count; j++)
                                    {
                                        XmlNode cNode = child.ChildNodes[j];

                                        if (cNode.Name == "note")
                                        {
                                            counter = j;
                                            break;
                                        }
                                    }

                                    child.InsertBefore(direction, child.ChildNodes[counter]);
                                }
                            }
                        }
                    }

                    // Flags are reset per part, so each part's matching measure is handled on its
                    // own.
                    typeCreated = false;
                    success = false;
                }
            }
        }

        /// <summary>
        /// Builds a metronome with beat-unit quarter and per-minute set to tempo exactly as given,
        /// without checking it.
        /// </summary>
        private XmlNode CreateTempoNode(string tempo)
        {
            XmlElement metronomeNode = exportDocument.CreateElement("metronome");
            XmlNode beatNode = exportDocument.CreateElement("beat-unit");
            beatNode.InnerText = "quarter";
            metronomeNode.AppendChild(beatNode);

            XmlNode tempoNode = exportDocument.CreateElement("per-minute"); // create tempostring node and set it equal to tempo.
            tempoNode.InnerText = tempo;
            metronomeNode.AppendChild(tempoNode);
            return metronomeNode;
        }

        public void DeleteTempo(int measureNum)
        {
            try {
                // Removes metronome children from the direction-types of the matching measure in
                // every part; the direction and direction-type elements remain, possibly empty.
                // Errors are swallowed.
                foreach (XmlNode n in this.exportDocument.DocumentElement)
                {
                    if (n.Name == "part")
                    {
                        foreach (XmlNode c in n.ChildNodes)
                        { 
                            for (int i = 0; i < c.Attributes.Count; i++)
                            {
                                if (c.Attributes[i].Name == "number" && c.Attributes[i].Value == measureNum.ToString())
                                {
                                    foreach (XmlNode grandChild in c.ChildNodes)
                                    {
                                        if (grandChild.Name == "direction")
                                        {
                                            foreach (XmlNode g in grandChild)
                                            {
                                                if (g.Name == "direction-type")
                                                {
                                                    for (int j = 0; j < g.ChildNodes.Count; j++)
                                                    {
                                                        XmlNode metroNode = g.ChildNodes[j];
                                                        if (metroNode.Name == "metronome")
                                                        {
                                                            g.RemoveChild(metroNode);
                                                        }
                                                    }
                                                }
                                        
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) { };
        }

        //Deprecated... Yet, still utilized.
        public void IDontSingHere(int MeasureNumber)
        {
            // Turns each pitched note of measure MeasureNumber in the currentPartName part into a
            // rest by putting an empty rest element where pitch was, so duration and the note's
            // other children stay.
            foreach (XmlNode node in exportDocument.DocumentElement)
            {                
                // Matches the part by its first attribute, which MapPart set to currentPartName.
                if (node.Name == "part" && node.Attributes[0].Value == currentPartName)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        for (int i = 0; i < child.Attributes.Count; i++)
                        {
                            if (child.Attributes[i].Name == "number" && child.Attributes[i].Value == MeasureNumber.ToString())
                            {
                                foreach (XmlNode grandChild in child.ChildNodes)
                                {
                                    if (grandChild.Name == "note")
                                    {
                                        foreach (XmlNode greatGrandChild in grandChild.ChildNodes)
                                        {
                                            if (greatGrandChild.Name == "pitch")
                                            {
                                                XmlElement rest = exportDocument.CreateElement("rest");

                                                grandChild.InsertBefore(rest, greatGrandChild);
                                                grandChild.RemoveChild(greatGrandChild);                                                
                                            }
                                        }
                                        
                                    }                                    
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces measure MeasureNum of the currentPartName part with newNode, which must already
        /// belong to exportDocument.
        /// </summary>
        private void ReplaceNodeInPart(XmlNode newNode, int MeasureNum)
        {
            foreach (XmlNode node in exportDocument.DocumentElement)
            {                
                if (node.Name == "part" && node.Attributes[0].Value == currentPartName)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        for (int i = 0; i < child.Attributes.Count; i++)
                        {
                            if (child.Attributes[i].Name == "number" && child.Attributes[i].Value == MeasureNum.ToString())
                            {
                                node.ReplaceChild(newNode, child);
                            }
                        }
                    }
                }
            }
        }

        public void ExportTestDoc()
        {
            // Writes exportDocument to testFile.xml, relative to the process's current directory.
            this.exportDocument.Save("testFile.xml");
        }

        /// <summary>
        /// Deletes top-level parts whose id is not in partNames; i steps back after each removal
        /// because ChildNodes is live and the next node moves into slot i. With no names set, every
        /// part is removed.
        /// </summary>
        private void RemoveUnusedParts()
        {
            try
            {
                for (int i = 0; i < this.exportDocument.DocumentElement.ChildNodes.Count; i++)
                {
                    XmlNode node = this.exportDocument.DocumentElement.ChildNodes[i];

                    if (node.Name == "part")
                    {
                        for (int j = 0; j < node.Attributes.Count; j++)
                        {
                            if (node.Attributes[j].Name == "id" && partNames.IndexOf(node.Attributes[j].Value) == -1)
                            {
                                this.exportDocument.DocumentElement.RemoveChild(node);
                                i--;
                            }
                        }
                    }
                }
            }
            catch (Exception e) { };
        }

        /// <summary>
        /// Same pruning for score-part entries inside part-list, so part-list matches the remaining
        /// parts.
        /// </summary>
        private void RemoveUnusedPartsList()
        {
            try
            {
                for (int i = 0; i < this.exportDocument.DocumentElement.ChildNodes.Count; i++)
                {
                    XmlNode node = this.exportDocument.DocumentElement.ChildNodes[i];

                    if (node.Name == "part-list")
                    {
                        for (int j = 0; j < node.ChildNodes.Count; j++)
                        {
                            XmlNode nChild = node.ChildNodes[j];
                            if (nChild.Name == "score-part")
                            {
                                for (int k = 0; k < nChild.Attributes.Count; k++)
                                {
                                    if (nChild.Attributes[k].Name == "id" && partNames.IndexOf(nChild.Attributes[k].Value) == -1)
                                    {
                                        node.RemoveChild(nChild);
                                        j--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) { };
        }

        /// <summary>
        /// Unless automap is set, keeps only the parts named through setPartName, then appends the
        /// accompaniment and serializes. Because the target is a StringWriter, the XML declaration
        /// reports utf-16. Both steps change exportDocument itself.
        /// </summary>
        public string ExportXmlDocAsString(bool automap = false)
        {
            if (!automap)
            {
                RemoveUnusedParts();
                RemoveUnusedPartsList();
            }

            // Each call appends another set of accompaniment parts with new ids.
            InsertAccompaniment();
            
            using (StringWriter stringWriter = new StringWriter())
            using (XmlWriter xmlWriter = XmlTextWriter.Create(stringWriter))
            {
                this.exportDocument.WriteTo(xmlWriter);
                xmlWriter.Flush();
                return stringWriter.GetStringBuilder().ToString();
            }           
        }

        /// <summary>
        /// Restores the detached multi-staff parts: each stored score-part is copied into part-list
        /// with a new GUID id and part-name Piano, and the j-th stored part gets the j-th GUID, so
        /// parts and score-parts are paired by position.
        /// </summary>
        public void InsertAccompaniment()
        {
            try
            {               
                // One new GUID per stored score-part, so ids differ between calls.
                List<string> IdList = accompanimentPartsList.ToArray().Select(f => Guid.NewGuid().ToString()).ToList();

                if (accompanimentPartsList.Count > 0)
                {
                    foreach (XmlNode node in exportDocument.DocumentElement)
                    {
                        if (node.Name == "part-list")
                        {
                            for (int i = 0; i < accompanimentPartsList.Count; i++)
                            { 
                                XmlNode partListTree = exportDocument.ImportNode((XmlNode)accompanimentPartsList[i], true);                    

                                foreach (XmlNode child in partListTree.ChildNodes)
                                {
                                    if (partListTree.Name == "score-part")
                                    {
                                        partListTree.Attributes[0].Value = IdList[i];

                                        foreach (XmlNode grandChild in partListTree.ChildNodes)
                                        {
                                            if (grandChild.Name == "part-name")
                                            {
                                                grandChild.InnerText = "Piano";
                                            }
                                        }
                                    }
                                }

                                node.AppendChild(partListTree);
                            }
                        }
                    }
                }

                if (accompanimentParts.Count > 0)
                {
                    // The id is written on the stored original node, which is then copied into
                    // exportDocument.
                    for (int j = 0; j < accompanimentParts.Count; j++)
                    {
                        ((XmlNode)accompanimentParts[j]).Attributes["id"].Value = IdList[j];
                        XmlNode part = exportDocument.ImportNode((XmlNode)accompanimentParts[j], true);
                        exportDocument.DocumentElement.AppendChild(part);
                    }
                }
            }
            catch (Exception e) { };               
        }

        /// <summary>
        /// Serializes exportDocument as it stands, without the pruning and accompaniment that
        /// ExportXmlDocAsString adds.
        /// </summary>
        public string returnCurrentXml()
        {
            using (StringWriter stringWriter = new StringWriter())
            using (XmlWriter xmlWriter = XmlTextWriter.Create(stringWriter))
            {
                this.exportDocument.WriteTo(xmlWriter);
                xmlWriter.Flush();
                return stringWriter.GetStringBuilder().ToString();
            }
        }

        /// <summary>
        /// Pairs a position in one track's containerArray list with the notations element that
        /// holds a slur, so the slur can be restored at that position.
        /// </summary>
        private class NotationStructure
        {
            private int index;
            private XmlNode notationNode;

            public NotationStructure()
            {

            }

            public NotationStructure(int index, XmlNode node)
            {
                try
                {
                    this.index = index;
                    notationNode = node;
                }
                catch (Exception e)
                {
                    index = -1;
                    notationNode = null;
                }
            }

            //Getter Functions
            //Getter Functions
            //Getter Functions
            public int getIndex()
            {
                return index;
            }

            public XmlNode getNotationNode()
            {
                return notationNode;
            }

            //Setter Functions
            //Setter Functions
            //Setter Functions

            public void setIndex(int i)
            {
                try
                {
                    // Negative indices are ignored and the old value is kept.
                    if (i >= 0)
                    {
                        index = i;
                    }
                }
                catch (Exception e)
                {
                    index = -1;
                }
            }

            public void setNotationNode(XmlNode node)
            {
                try
                {
                    // Null is ignored and the old node is kept.
                    if (node != null)
                    {
                        notationNode = node;
                    }
                }
                catch (Exception e)
                {
                    notationNode = null;
                }
            }
        }
    }
}
