/*
 * Reads a MusicXML score held in an XDocument in two passes. GenerateQuestions walks each measure
 * number across the single-staff parts and records, for each count of stacked staves and each
 * staff slot, which note-group sizes occur. GenerateAutoMappedXml then uses the answers to build a
 * part holding one chosen staff and one chosen note per group, placed behind a part of
 * whole-measure rests that carries attributes, directions and barlines. Both passes first split
 * multi-staff parts with RemoveGrandStaff when no single-staff part exists, and they take the
 * coordinate path when staffspace comments exist without bypass_coords. The given document is
 * changed in place.
 */
using ObsaVia.Service.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EvsaRix.Sheetmusic
{
    /// <summary>
    /// Keeps no state between calls apart from the NoteOrder table; every public method works on
    /// the XDocument it is given, and most of them change it.
    /// </summary>
    public class SheetMusicHandler
    {
        #region Lookups
        /// <summary>
        /// Reads the staff position stored in a measure's comment containing "staffspace": the text
        /// between the first '(' and the first ')' is split on commas, and the last value is
        /// returned as an int. For example, a comment "staffspace(120,45,2)" yields 2. Returns 0
        /// when the measure has no such comment, which question generation treats as an
        /// unpositioned staff.
        /// </summary>
        private int GetStaffSpaceFromMeasure(XElement Measure)
        {
            // Only the measure's direct child nodes are searched, not nested ones, and the first
            // matching comment wins when there are several.
            string comment = ((XComment)Measure.Nodes().Where(e => e is XComment)
                                                     .FirstOrDefault(f => ((XComment)f).Value
                                                                     .Contains("staffspace")))
                                                     ?.Value;

            // A missing comment and an empty one both give 0, so such measures are filtered out
            // where a positive value is required.
            if (string.IsNullOrEmpty(comment))
            {
                return 0;
            }

            // commaIndex is the position just after the first '(' and length runs up to the first
            // ')', so the text needs '(' before ')' for Substring to get valid bounds.
            int commaIndex = comment.IndexOf('(') + 1;
            int length = comment.IndexOf(')') - commaIndex;
            // Only the last comma-separated value counts; with no comma the whole bracketed text
            // is converted, and Convert.ToInt32 throws if it is not an integer.
            return Convert.ToInt32(comment.Substring(commaIndex, length).Split(new char[] { ',' }).LastOrDefault());
        }

        /// <summary>
        /// Returns the parts that have one staff: either no staves element at all, or a first
        /// staves value below 2 with no staff number above 1. Results are lazy, come in document
        /// order and are recomputed on every enumeration, so callers that add parts take a ToList
        /// snapshot first.
        /// </summary>
        private IEnumerable<XElement> GetOrderedStaffList(XDocument xDoc)
        {
            return xDoc.Descendants(XName.Get("part"))
                .Where(e => !e.Descendants(XName.Get("staves")).Any() || (Convert.ToInt16(e.Descendants(XName.Get("staves")).FirstOrDefault().Value) < 2 && !e.Descendants(XName.Get("staff")).Any(f => Convert.ToInt16(f.Value) > 1)));
        }
        #endregion

        #region MAP_QUESTIONS
        /// <summary>
        /// Entry point for the question pass. Both comment checks look at the document as received,
        /// before any grand-staff split, and decide which generator runs; a "bypass_coords" comment
        /// anywhere forces the document-order path even when staffspace comments exist.
        /// </summary>
        public List<AutomapQuestions> GenerateQuestions(XDocument doc)
        {
            var hasStaffSpaces = doc.DescendantNodes().Any(e => e is XComment && ((XComment)e).Value.Contains("staffspace"));
            var coordsBypass = doc.DescendantNodes().Any(e => e is XComment && ((XComment)e).Value.Contains("bypass_coords"));
            // When every part has two or more staves, the parts are split into one part per staff
            // so that GetOrderedStaffList has parts to return; this changes the caller's document.
            if (!GetOrderedStaffList(doc).Any())
            {
                RemoveGrandStaff(doc);
            }

            if (hasStaffSpaces == true && coordsBypass == false)
            {
                return GenerateQuestionsFromCoords(doc);
            }
            
            return GenerateQuestions_Old(doc);
        }

        /// <summary>
        /// Parses a note's default-x in the current culture after swapping '.' for the culture's
        /// decimal separator, so "120.5" reads as 120.5 under a comma-decimal culture as well. The
        /// attribute must be present.
        /// </summary>
        double GetXVal(XElement note)
        {
            return double.Parse(note.Attribute(XName.Get("default-x")).Value.Replace('.', Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator)));
        }

        /// <summary>
        /// Groups a measure's notes into sets at about the same horizontal position. Each set
        /// starts at its leftmost note and takes every following note whose x is below that start
        /// plus resolution; the first note at or past that bound opens the next set, keyed by its
        /// own x. With resolution 35, x values 10, 20, 44, 50, 90 give {10: [10, 20, 44], 50: [50],
        /// 90: [90]}. Resolution must be positive, or a set can reuse the previous key and Add
        /// throws.
        /// </summary>
        Dictionary<double, List<XElement>> GetNoteSets(XElement measure, int resolution = 35)
        {
            // Grace notes and notes without any attribute are left out; the rest are sorted by
            // default-x, and OrderBy being stable keeps document order for notes at equal x.
            List<XElement> notes = measure.Descendants(XName.Get("note"))
                                          .Where(e => 
                                                        !e.Elements(XName.Get("grace")).Any() 
                                                        && e.HasAttributes
                                                  )
                                          .OrderBy(e => double.Parse(e.Attribute(XName.Get("default-x")).Value.Replace('.', Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator)))).ToList();

            Dictionary<double, List<XElement>> noteSets = new Dictionary<double, List<XElement>>();

            // A measure with no eligible notes yields an empty dictionary, which the callers'
            // loops simply pass over.
            if (notes.Any())
            {
                double firstNote = GetXVal(notes.FirstOrDefault());
                var currentSet = new List<XElement>();

                foreach (XElement note in notes)
                {
                    // The comparison is always against the set's first note, not the previous one.
                    // With resolution 35, notes at 0, 20, 40, 60 split into [0, 20] and [40, 60].
                    if (GetXVal(note) < (firstNote + resolution))
                    {
                        currentSet.Add(note);
                    }
                    else
                    {
                        noteSets.Add(firstNote, currentSet);
                        firstNote = GetXVal(note);
                        currentSet = new List<XElement> { note };
                    }
                }

                // The last open set is added after the loop; since notes is not empty it holds at
                // least the final note.
                noteSets.Add(firstNote, currentSet);
            }
            

            return noteSets;
        }

        /// <summary>
        /// Builds one AutomapQuestions entry per distinct number of stacked staves, counting only
        /// measures whose staffspace value is positive. Within an entry, slot j is the j-th measure
        /// by ascending staffspace, and its Harmonies list gathers every note-group size found in
        /// that slot across all measures with that staff count. Entries and each Harmonies list are
        /// sorted ascending before returning.
        /// </summary>
        public List<AutomapQuestions> GenerateQuestionsFromCoords(XDocument doc)
        {
            List<AutomapQuestions> questions = new List<AutomapQuestions>();

            var orderedStaffs = GetOrderedStaffList(doc);

            // No single-staff part means nothing to ask about; returning here also keeps Max below
            // from running on an empty sequence.
            if (!orderedStaffs.Any())
            {
                return new List<AutomapQuestions>();
            }

            // Measure numbers are read as integers and the loop covers 1 through the highest, so a
            // measure numbered 0 is never visited here.
            int longestMeasureCount = orderedStaffs.Descendants(XName.Get("measure")).Max(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value));
            int i = 1;
            while (i <= longestMeasureCount)
            {
                
                // Gathers measures from all single-staff parts that share number i and have a
                // positive staffspace, in ascending staffspace order.
                var concurrentMeasures = orderedStaffs.Descendants(XName.Get("measure")).Where(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value) == i && GetStaffSpaceFromMeasure(e) > 0).OrderBy(e => GetStaffSpaceFromMeasure(e)).ToList();

                if (concurrentMeasures.Any())
                {
                    //if the vertical staff set doesn't exist.
                    if (!questions.Any(e=>e.Staves.Capacity == concurrentMeasures.Count()))
                    {
                        questions.Add(new AutomapQuestions { Staves = new List<Staff>(concurrentMeasures.Count()) });
                    }

                    // managingSet is the entry for this staff count, created just above if it was
                    // missing.
                    var managingSet = questions.FirstOrDefault(e => e.Staves.Capacity == concurrentMeasures.Count());

                    for (int j = 0; j < concurrentMeasures.Count(); j++)
                    {
                        XElement staff = concurrentMeasures[j];

                        //if the horizontal staff line doesn't exist.
                        if (managingSet.Staves.Count <= j)
                        {
                            managingSet.Staves.Add(new Staff { Harmonies = new List<int>() });
                        }

                        var noteSets = GetNoteSets(staff);
                        // hasChords carries over from one note set to the next within this staff.
                        // A set whose notes have more than one distinct duration stops the
                        // following set from being recorded.
                        var hasChords = false;

                        foreach (var set in noteSets)
                        {
                            if (!hasChords)
                            {
                                int harmonies = set.Value.Count();
                                // Each set size is stored at most once per slot.
                                if (!managingSet.Staves[j]?.Harmonies?.Any(e => e == harmonies) ?? true)
                                {
                                    managingSet.Staves[j].Harmonies.Add(harmonies);
                                }
                            }

                            // For example, a set of three notes with durations 2, 2 and 4 records
                            // 3 and then sets hasChords, so the next set's size is skipped; that
                            // next set's own durations decide for the set after it. Every grouped
                            // note needs a duration element.
                            hasChords = (set.Value.Select(e => Convert.ToInt32(e.Element(XName.Get("duration")).Value)).Distinct().Count() > 1);
                        }
                    }
                }

                i++;
            }

            // Entries with fewer staves come first, and each slot's sizes become ascending, for
            // example [3, 1, 2] turns into [1, 2, 3].
            questions = questions.OrderBy(e => e.Staves.Count).ToList();
            questions.ForEach(e => { if (e.Staves.Any()) { e.Staves.ForEach(Staff => Staff.Harmonies = Staff.Harmonies.OrderBy((q) => q).ToList()); } });
            return questions;
        }

        /// <summary>
        /// Same as GenerateQuestionsFromCoords, except that concurrent measures are all
        /// single-staff measures numbered i in document order, with no staffspace filtering or
        /// sorting, and notes are grouped with the tighter resolution of 15.
        /// </summary>
        public List<AutomapQuestions> GenerateQuestions_Old(XDocument doc)
        {
            List<AutomapQuestions> questions = new List<AutomapQuestions>();

            var orderedStaffs = GetOrderedStaffList(doc);

            if (!orderedStaffs.Any())
            {
                return new List<AutomapQuestions>();
            }

            var longestMeasureCount = orderedStaffs.Descendants(XName.Get("measure")).Max(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value));

            int i = 1;
            
            while (i <= longestMeasureCount)
            {
                // The number attribute is compared as text with i here, so it must be written
                // exactly as the integer ("7", not "07") to be counted.
                var concurrentMeasures = orderedStaffs.Descendants(XName.Get("measure")).Where(e => e.Attribute(XName.Get("number")).Value == i.ToString()).ToList();

                if (concurrentMeasures.Any())
                {
                    //if the vertical staff doesn't exist.
                    if (!questions.Any(e => e.Staves.Capacity == concurrentMeasures.Count()))
                    {
                        questions.Add(new AutomapQuestions { Staves = new List<Staff>(concurrentMeasures.Count()) });
                    }

                    var managingSet = questions.FirstOrDefault(e => e.Staves.Capacity == concurrentMeasures.Count());

                    for (int j = 0; j < concurrentMeasures.Count(); j++)
                    {
                        XElement staff = concurrentMeasures[j];

                        //if the horizontal staff line doesn't exist.
                        if (managingSet.Staves.Count <= j)
                        {
                            managingSet.Staves.Add(new Staff { Harmonies = new List<int>() });
                        }

                        // With 15, a note 15 or more units right of its set's first note starts a
                        // new set, where the coordinate path allows up to 35.
                        var noteSets = GetNoteSets(staff, 15);
                        var hasChords = false;

                        foreach (var set in noteSets)
                        {
                            if(!hasChords)
                            {
                                int harmonies = set.Value.Count();

                                if(!managingSet.Staves[j]?.Harmonies?.Any(e => e == harmonies) ?? true)
                                {
                                    managingSet.Staves[j].Harmonies.Add(harmonies);
                                }
                            }
                            

                            hasChords = (set.Value.Select(e => Convert.ToInt32(e.Element(XName.Get("duration")).Value)).Distinct().Count() > 1);
                        }
                    }
                }
                i++;
            }

            questions = questions.OrderBy(e => e.Staves.Count).ToList();
            questions.ForEach(e => { if (e.Staves.Any()) { e.Staves.ForEach(Staff => Staff.Harmonies = Staff.Harmonies.OrderBy((q) => q).ToList()); } });
            return questions;
        }

        #endregion
        #region Set Question Answers

        /// <summary>
        /// Entry point for the mapping pass, choosing a path with the same comment checks as
        /// GenerateQuestions. The coordinate path matches each measure's staff count against the
        /// whole answer list, while the document-order path receives only the first answer and
        /// applies it to every measure.
        /// </summary>
        public XDocument GenerateAutoMappedXml(XDocument doc, List<AutomapAnswers> answers)
        {
            var hasStaffSpaces = doc.DescendantNodes().Any(e => e is XComment && ((XComment)e).Value.Contains("staffspace"));
            var coordsBypass = doc.DescendantNodes().Any(e => e is XComment && ((XComment)e).Value.Contains("bypass_coords"));
            if (!GetOrderedStaffList(doc).Any())
            {
                RemoveGrandStaff(doc);
            }

            if (hasStaffSpaces == true && coordsBypass == false)
            {
                return GenerateAutoMappedXmlFromCoords(doc, answers);
            }

            return GenerateAutoMappedXml_Old(doc, answers.FirstOrDefault());
        }

        /// <summary>
        /// Rebuilds the document around a new part "MP" and a leading "P0" tempomap part. Each
        /// measure number i is handled once. P0 receives a measure with the score's attributes,
        /// first direction, barlines and one whole-measure rest, and MP receives a copy of the
        /// staff chosen by the answer for that staff count. In that measure, note sets are matched
        /// to harmony answers by size; the chosen note of each set is taken out of the source
        /// staff, while the other notes are taken out of the MP copy.
        /// </summary>
        public XDocument GenerateAutoMappedXmlFromCoords(XDocument doc, List<AutomapAnswers> answers)
        {
            var partListElement = doc.Descendants(XName.Get("part-list")).FirstOrDefault();
            // Taken as a list before any part is added, so the MP and P0 parts inserted below,
            // which have no staves element, are never counted as staves.
            var orderedStaffs = GetOrderedStaffList(doc).ToList();
            var newPartID = "MP";

            foreach (var part in partListElement.Elements(XName.Get("score-part")).ToList())
            {
                var thisPart = doc.Descendants(XName.Get("part")).FirstOrDefault(e => e.Attribute(XName.Get("id")).Value == part.Attribute(XName.Get("id")).Value);
                // A part with more than one staff is renamed "Piano"; every other part gets an
                // underscore prefix, so "Flute" becomes "_Flute".
                if (thisPart.Descendants(XName.Get("staves")).Any(e => Convert.ToInt16(e.Value) > 1) || thisPart.Descendants(XName.Get("staff")).Any(e => Convert.ToInt16(e.Value) > 1))
                {
                    part.Element(XName.Get("part-name")).SetValue("Piano");
                }
                else
                {
                    part.Element(XName.Get("part-name")).SetValue($"_{part.Element(XName.Get("part-name")).Value}");
                }

                // A part whose first measure is empty gets the attributes of the first measure
                // numbered 1 that has them; Add copies an element that already has a parent, so
                // the source keeps its own.
                if (!thisPart.Elements(XName.Get("measure")).FirstOrDefault().HasElements)
                {
                    thisPart.Elements(XName.Get("measure")).FirstOrDefault().Add(doc.Descendants(XName.Get("measure")).FirstOrDefault(e=>Convert.ToInt16(e.Attribute(XName.Get("number")).Value) == 1 
                                                                                                                                                && e.Elements(XName.Get("attributes")).Any())
                                                                                                                                     .Element(XName.Get("attributes")));
                }
            }

            // AddFirst puts MP at the head of the part list, and the tempomap score-part added
            // next goes in front of it, giving P0, MP and then the existing parts, the same order
            // the part elements get.
            partListElement.AddFirst(XElement.Parse($"<score-part id='{newPartID}'>" + @"
                                                          <part-name>My Part</part-name>
                                                        </score-part>"));

            //add midi part
            doc.Descendants(XName.Get("part")).FirstOrDefault().AddBeforeSelf(XElement.Parse($"<part id='{newPartID}'></part>"));
            // MP was inserted before the first part, so it is now the first part in the document.
            var newXMLPart = doc.Descendants(XName.Get("part")).FirstOrDefault();

            //add tempomap part
            partListElement.AddFirst(XElement.Parse(@"<score-part id='P0'>
                                                          <part-name>tempomap</part-name>
                                                        </score-part>"));
            // P0 goes before MP, so the first part found below is the tempomap part.
            doc.Descendants(XName.Get("part")).FirstOrDefault().AddBeforeSelf(XElement.Parse("<part id='P0'></part>"));

            // measures is the P0 part; each loop pass appends exactly one measure to it.
            var measures = doc.Descendants(XName.Get("part")).FirstOrDefault();

            // The range comes from single-staff parts only, so the loop runs from 1 to their
            // highest measure number.
            var longestMeasureCount = orderedStaffs.Descendants(XName.Get("measure")).Max(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value));
            int i = 1;

            while (i <= longestMeasureCount)
            {
                // Measures without a staffspace comment are kept here and sort first with value 0,
                // so StaffCount is compared against every single-staff measure numbered i.
                var concurrentMeasures = orderedStaffs.Descendants(XName.Get("measure")).Where(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value) == i).OrderBy(e => GetStaffSpaceFromMeasure(e)).ToList();
                // These strings are XML fragments pasted into the P0 measure, and into MP when no
                // staff has measure i; each stays empty when nothing of that kind is found.
                string staffPropertiesString = "";
                string startNewKeySignature = "";
                string startBarline = "";
                string endBarline = "";
                string restMeasure = "";

                // The first measure numbered i anywhere in the document that holds a non-grace
                // note supplies the attributes, direction, rest length and barlines.
                var workingMeasure = doc.Descendants(XName.Get("measure"))
                                            .Where(e => e.Attribute(XName.Get("number")).Value == i.ToString())
                                            .FirstOrDefault(e => e.Descendants(XName.Get("note")).Any(f => !f.Descendants(XName.Get("grace")).Any()));

                // Only measure 1 has a fallback: attributes come from the first measure numbered 1
                // that has any, and the chain expects such a measure to exist.
                if (i == 1 && workingMeasure == null)
                {
                    staffPropertiesString = doc.Descendants(XName.Get("measure"))
                                               .Where(e => e.Attribute(XName.Get("number")).Value == i.ToString())
                                               .FirstOrDefault(e => e.Descendants(XName.Get("attributes")).Any())
                                               .Descendants(XName.Get("attributes"))
                                               .FirstOrDefault()
                                               .ToString();
                }
                else if (workingMeasure != null && workingMeasure.Descendants(XName.Get("attributes")).Any())
                {
                    staffPropertiesString = workingMeasure.Descendants(XName.Get("attributes")).FirstOrDefault().ToString();
                }

                // Same fallback for the first direction of measure 1, which also has to exist.
                if (i == 1 && workingMeasure == null)
                {
                    startNewKeySignature = doc.Descendants(XName.Get("measure"))
                                               .Where(e => e.Attribute(XName.Get("number")).Value == i.ToString())
                                               .FirstOrDefault(e => e.Descendants(XName.Get("direction")).Any())
                                               .Descendants(XName.Get("direction"))
                                               .FirstOrDefault()
                                               .ToString();
                }
                else if (workingMeasure != null && workingMeasure.Descendants(XName.Get("direction")).Any())
                {
                    startNewKeySignature = workingMeasure.Descendants(XName.Get("direction")).FirstOrDefault().ToString();
                }

                if (workingMeasure != null && workingMeasure.Descendants(XName.Get("note")).Any())
                {

                    // Only notes in the same voice as the measure's first non-grace note are kept,
                    // so a second voice does not lengthen the rest; every note in the measure
                    // needs a voice element.
                    List<XElement> notes = workingMeasure.Descendants(XName.Get("note"))
                                                 .Where(e => int.Parse(e.Element(XName.Get("voice")).Value) == int.Parse(workingMeasure.Descendants(XName.Get("note")).Where(v => !v.Descendants(XName.Get("grace")).Any()).FirstOrDefault().Descendants(XName.Get("voice")).FirstOrDefault().Value))
                                                 .ToList();

                    var duration = 0;
                    // Chord members and grace notes add no time, so the sum is the length of that
                    // voice: durations 2, 2 and 4 plus a chord note of 2 give a rest of 8.
                    notes.Where(e => !e.Descendants(XName.Get("grace")).Any() && !e.Descendants(XName.Get("chord")).Any()).ToList().ForEach(e => duration += int.Parse(e.Element(XName.Get("duration")).Value));

                    // A single rest marked measure='yes' fills the whole measure in voice 1.
                    restMeasure =
                            $@"<note>
                                    <rest measure='yes' />
                                        <duration> {duration} </duration>
                                    <voice>1</voice>
                                </note>";
                }

                if (workingMeasure != null && workingMeasure.Descendants(XName.Get("barline")).Any())
                {
                    // A barline whose ending has type "start" goes before the rest and any other
                    // barline after it; when several qualify, the last of each kind wins.
                    workingMeasure.Descendants(XName.Get("barline")).ToList().ForEach(e => { if (e.Elements(XName.Get("ending")).Any() && e.Element(XName.Get("ending")).Attributes(XName.Get("type")).Any() && e.Element(XName.Get("ending")).Attribute(XName.Get("type")).Value == "start") { startBarline = e.ToString(); } else { endBarline = e.ToString(); } });
                }

                // The fragments are joined as text and parsed as one measure, in the order
                // attributes, direction, opening barline, rest, closing barline.
                measures.Add(XElement.Parse($@"<measure number='{i}'>
                                                                {staffPropertiesString}
                                                                {startNewKeySignature}
                                                                {startBarline}
                                                                {restMeasure}
                                                                {endBarline} 
                                                            </measure>"));

                // When no single-staff part has measure i, MP gets the same rest-filled measure,
                // so its numbering has no gap.
                if (!concurrentMeasures.Any())
                {
                    newXMLPart.Add(XElement.Parse($@"<measure number='{i}'>
                                                                {staffPropertiesString}
                                                                {startNewKeySignature}
                                                                {startBarline}
                                                                {restMeasure}
                                                                {endBarline} 
                                                            </measure>"));
                    i++;
                    continue;
                }

                // The answer used is the first whose StaffCount equals the number of staves in
                // this measure.
                var currentAnswer = answers.FirstOrDefault(e => e.StaffCount == concurrentMeasures.Count());

                if (currentAnswer == null)
                {
                    // With no matching answer, MP receives a copy of the last measure numbered i
                    // that has no step element, that is, no pitched note; if none exists, Add
                    // receives null and adds nothing.
                    newXMLPart.Add(orderedStaffs.Descendants(XName.Get("measure")).LastOrDefault(e => e.Attribute(XName.Get("number")).Value == i.ToString() && !e.Descendants(XName.Get("step")).Any()));
                    i++;
                    continue;
                }

                // StaffChoice is 1-based over the staffspace order. With staff spaces [0, 40, 95]
                // and StaffChoice 2, the measure at 40 is chosen; when two measures share a value,
                // the first of them is used.
                var staffSpaces = concurrentMeasures.Select(e => GetStaffSpaceFromMeasure(e)).ToList();
                var chosenStaffSpace = staffSpaces[currentAnswer.StaffChoice - 1];
                var chosenStaff = concurrentMeasures.FirstOrDefault(e => GetStaffSpaceFromMeasure(e) == chosenStaffSpace);

                // Add copies the measure because it still belongs to its part: noteSets below come
                // from the source measure, while staffspace_mstaff is the copy now in MP.
                newXMLPart.Add(chosenStaff);
                var noteSets = GetNoteSets(chosenStaff);

                var chosenNotes = new List<XElement>();
                var removedNotes = new List<XElement>();

                // MP receives one measure per number, so looking it up by i finds the copy just
                // added.
                var staffspace_mstaff = newXMLPart.Descendants(XName.Get("measure"))
                                                    .FirstOrDefault(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value) == i);

                // The copy is grouped with the same resolution as the source, so its sets line up
                // with the source sets.
                var subStaffNotes_mstaff = GetNoteSets(staffspace_mstaff);


                // lastUsedVoice stays -1 unless the previously handled set had mixed durations; in
                // that case only a set whose picked note shares that voice is processed.
                int lastUsedVoice = -1;
                var hasChord = false;

                foreach (var set in noteSets)
                {
                    // The harmony answer is the one whose Part equals the set's size; with no
                    // answer or a Choice of 0 or less, the set is left alone unless the previous
                    // set had mixed durations.
                    var hph = currentAnswer.Harmonies.FirstOrDefault((e) => e.Part == set.Value.Count());
                    if ((hph != null && hph.Choice > 0) || hasChord)
                    {
                        // Notes are ordered by largest default-y first, so y values -10, -25, -40
                        // with Choice 2 pick the note at -25.
                        var formattedSet = set.Value.ToList().OrderByDescending(e => double.Parse(e.Attribute(XName.Get("default-y")).Value.Replace('.', Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator))))
                                                       .ToList();

                        // After a mixed-duration set the answer is not consulted, and the set's
                        // leftmost note is used.
                        var nodeToUse = !hasChord ? formattedSet[hph.Choice - 1] : set.Value.FirstOrDefault();
                        // hasChord is updated from this set before the voice check, so it governs
                        // the next set even when this one is then skipped.
                        hasChord = set.Value.Select(e => Convert.ToInt32(e.Element(XName.Get("duration")).Value)).Distinct().Count() > 1;
                        

                        if (lastUsedVoice == -1 || (Convert.ToInt32(nodeToUse.Element(XName.Get("voice")).Value) == lastUsedVoice))
                        {
                            if (hasChord)
                            {
                                lastUsedVoice = Convert.ToInt32(nodeToUse.Element(XName.Get("voice")).Value);
                            }
                            else
                            {
                                lastUsedVoice = -1;
                            }
                            // In a set containing a chord element, the picked note is removed
                            // outright, since the other notes still take up the time; otherwise it
                            // becomes a rest, so the source keeps its rhythm.
                            if (set.Value.Descendants(XName.Get("chord")).Any())
                            {
                                chosenNotes.Add(nodeToUse);
                            }
                            else
                            {
                                removedNotes.Add(nodeToUse);
                            }

                            // chordlist is the set's own list, so removing nodeToUse changes only
                            // that list; the XML is not touched until the lists are applied below.
                            var chordlist = set.Value;
                            chordlist.Remove(nodeToUse);

                            // In MusicXML a chord element marks a note that sounds with the one
                            // before it, and a chord's first note has none. With the picked note
                            // gone, every remaining note is marked, the mark is then taken off the
                            // first of them, and the picked note loses its own mark.
                            if (chordlist.Any(e => e.Descendants(XName.Get("chord")).Any()))
                            {
                                chordlist.ForEach(e => { if (!e.Elements(XName.Get("chord")).Any()) { e.AddFirst(XElement.Parse($"<chord />")); } });
                                chordlist.FirstOrDefault().Element(XName.Get("chord")).Remove();
                                nodeToUse.Descendants(XName.Get("chord")).Remove();
                            }
                        }
                    }

                }

                
                // The second pass works on the MP copy and starts with fresh chord and voice
                // state.
                lastUsedVoice = -1;
                hasChord = false;
                // Here the roles flip: the picked note stays in MP, and every other note of the
                // set is removed if the set holds a chord element, or turned into a rest
                // otherwise.
                foreach (var set in subStaffNotes_mstaff)
                {
                    var hph = currentAnswer.Harmonies.FirstOrDefault((e) => e.Part == set.Value.Count());
                    var formattedSet = set.Value.ToList().OrderByDescending(e => double.Parse(e.Attribute(XName.Get("default-y")).Value.Replace('.', Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator))))
                                                   .ToList();
                    if ((hph != null && hph.Choice > 0) || hasChord)
                    {
                        var chosenNote = !hasChord ? formattedSet[hph.Choice - 1] : set.Value.FirstOrDefault();
                        hasChord = set.Value.Select(e => Convert.ToInt32(e.Element(XName.Get("duration")).Value)).Distinct().Count() > 1;
                        if (lastUsedVoice == -1 || (Convert.ToInt32(chosenNote.Element(XName.Get("voice")).Value) == lastUsedVoice))
                        {
                            if (hasChord)
                            {
                                lastUsedVoice = Convert.ToInt32(chosenNote.Element(XName.Get("voice")).Value);
                            }
                            else
                            {
                                lastUsedVoice = -1;
                            }
                            // notesTokeep holds every note of the set except chosenNote, and those
                            // are the notes taken out of the MP copy.
                            var notesTokeep = formattedSet.Where(e=>!e.Equals(chosenNote));
                            if (set.Value.Descendants(XName.Get("chord")).Any())
                            {
                                chosenNotes.AddRange(notesTokeep);
                            }
                            else
                            {
                                removedNotes.AddRange(notesTokeep);
                            }
                        }
                        else if(set.Value.Descendants(XName.Get("chord")).Any())
                        {
                            chosenNotes.AddRange(formattedSet);
                        }
                        else
                        {
                            removedNotes.AddRange(formattedSet);
                        }
                        // The kept note loses any chord element, so it stands on its own in MP.
                        chosenNote.Descendants(XName.Get("chord")).Remove();

                    }else if (set.Value.Descendants(XName.Get("chord")).Any())
                    {
                        // Sets without a usable answer are taken out of MP entirely, while the
                        // source keeps them.
                        chosenNotes.AddRange(formattedSet);
                    }
                    else
                    {
                        removedNotes.AddRange(formattedSet);
                    }

                }

                // Grace notes are never grouped, so every note in MP carrying a grace element is
                // removed here; grace notes of earlier measures are already gone.
                foreach (var n in newXMLPart.Descendants(XName.Get("grace")))
                {
                    chosenNotes.Add(n.Parent);
                }

                // Elements are detached only after both passes have finished reading the sets.
                chosenNotes.ForEach(e =>
                {
                    e.Remove();
                });
                removedNotes.ForEach(e =>
                {
                    // A rest keeps only duration, type, voice and dot, with a rest element put
                    // first; every other child is dropped, while the note's attributes such as
                    // default-x stay.
                    e.Descendants().Where(f => f.Name != XName.Get("duration") && f.Name != XName.Get("type") && f.Name != XName.Get("voice") && f.Name != XName.Get("dot")).ToList().ForEach(node =>
                    {
                        node.Remove();
                    });
                    e.AddFirst(XElement.Parse("<rest/>"));
                });

                i++;
            }

            // A backup moves the time position back, which has no meaning before any note, so
            // leading backups are dropped one at a time; the loop stops at the first backup
            // preceded by a note, so later backups stay.
            doc.Descendants(XName.Get("measure")).ToList().ForEach(e =>
            {
                var backupTags = e.Descendants(XName.Get("backup")).FirstOrDefault();
                while (backupTags != null && !backupTags.ElementsBeforeSelf().Any(c => c.Name == XName.Get("note")))
                {
                    backupTags.Remove();
                    backupTags = e.Descendants(XName.Get("backup")).FirstOrDefault();
                }
            });

            // P0 measures may carry staves from copied attributes, and these are stripped from the
            // tempomap part.
            measures.Descendants(XName.Get("staves")).ToList().ForEach(e => { e.Remove(); });

            return doc;
        }
        /// <summary>
        /// Mapping used without staffspace comments or with bypass_coords. It follows
        /// GenerateAutoMappedXmlFromCoords but applies one answer to every measure, takes staff
        /// StaffChoice in document order, groups notes with resolution 15, ranks a set's notes by
        /// pitch rather than default-y, and starts at measure 0 when one exists. It finishes by
        /// cleaning offsets, note child order and harmony elements.
        /// </summary>
        public XDocument GenerateAutoMappedXml_Old(XDocument doc, AutomapAnswers answers)
        {
            var partListElement = doc.Descendants(XName.Get("part-list")).FirstOrDefault();
            var orderedStaffs = GetOrderedStaffList(doc).ToList();
            var newPartID = "MP";

            // Holds the names already given to single-staff parts, without the underscore, so each
            // new name can be made unique.
            var partNames = new List<string>();


            foreach (var part in partListElement.Elements(XName.Get("score-part")).ToList())
            {
                var thisPart = doc.Descendants(XName.Get("part")).FirstOrDefault(e => e.Attribute(XName.Get("id")).Value == part.Attribute(XName.Get("id")).Value);
                if (thisPart.Descendants(XName.Get("staves")).Any(e => Convert.ToInt16(e.Value) > 1) || thisPart.Descendants(XName.Get("staff")).Any(e => Convert.ToInt16(e.Value) > 1))
                {
                    part.Element(XName.Get("part-name")).SetValue("Piano");
                }
                else
                {

                    var currentName = part.Element(XName.Get("part-name")).Value;
                    var number = 2;

                    // A repeated name gets a number starting at 2, with each try built from the
                    // original name, so three parts named Oboe become _Oboe, _Oboe2 and _Oboe3.
                    while (partNames.Any(e => e == currentName))
                    {
                        currentName = part.Element(XName.Get("part-name")).Value;
                        currentName = currentName + number.ToString();
                        number++;
                    }

                    partNames.Add(currentName);
                    part.Element(XName.Get("part-name")).SetValue("_" + currentName);

                }

                if (!thisPart.Elements(XName.Get("measure")).FirstOrDefault().HasElements)
                {
                    thisPart.Elements(XName.Get("measure")).FirstOrDefault().Add(doc.Descendants(XName.Get("measure")).FirstOrDefault(e=>Convert.ToInt16(e.Attribute(XName.Get("number")).Value) == 1 
                                                                                                                                                && e.Elements(XName.Get("attributes")).Any())
                                                                                                                                     .Element(XName.Get("attributes")));
                }
            }

            partListElement.AddFirst(XElement.Parse($"<score-part id='{newPartID}'>" + @"
                                                          <part-name>My Part</part-name>
                                                        </score-part>"));

            //select staff of interest
            var chosenStaff = GetOrderedStaffList(doc).ToList()[answers.StaffChoice - 1];

            //add midi part
            doc.Descendants(XName.Get("part")).FirstOrDefault().AddBeforeSelf(XElement.Parse($"<part id='{newPartID}'></part>"));
            var newXMLPart = doc.Descendants(XName.Get("part")).FirstOrDefault();

            //add tempomap part
            partListElement.AddFirst(XElement.Parse(@"<score-part id='P0'>
                                                          <part-name>tempomap</part-name>
                                                        </score-part>"));
            doc.Descendants(XName.Get("part")).FirstOrDefault().AddBeforeSelf(XElement.Parse("<part id='P0'></part>"));

            var measures = doc.Descendants(XName.Get("part")).FirstOrDefault();

            var longestMeasureCount = orderedStaffs.Descendants(XName.Get("measure")).Max(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value));

            // If any measure in the document is numbered 0, the loop starts at 0 so that measure
            // is mapped as well; otherwise it starts at 1.
            var firstMeasure = 0;
            if (doc.Descendants(XName.Get("measure")).Any(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value) == 0))
            {
                firstMeasure = 1;
            }

            int i = 1 - firstMeasure;

            while (i <= longestMeasureCount)
            {
                // Concurrent measures stay in document order here; nothing sorts them by staff
                // space.
                List<XElement> concurrentMeasures = orderedStaffs.Descendants(XName.Get("measure")).Where(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value) == i).ToList();
                string staffPropertiesString = "";
                string startNewKeySignature = "";
                string startBarline = "";
                string endBarline = "";
                string restMeasure = "";


                var workingMeasure = doc.Descendants(XName.Get("measure"))
                                            .Where(e => e.Attribute(XName.Get("number")).Value == i.ToString())
                                            .FirstOrDefault(e => e.Descendants(XName.Get("note")).Any(f => !f.Descendants(XName.Get("grace")).Any()));

                // Only i == 1 has the fallback, so for measure 0 without a note-bearing measure
                // the fragments stay empty.
                if (i == 1 && workingMeasure == null)
                {
                    staffPropertiesString = doc.Descendants(XName.Get("measure"))
                                               .Where(e => e.Attribute(XName.Get("number")).Value == i.ToString())
                                               .FirstOrDefault(e => e.Descendants(XName.Get("attributes")).Any())
                                               .Descendants(XName.Get("attributes"))
                                               .FirstOrDefault()
                                               .ToString();
                }
                else if (workingMeasure != null && workingMeasure.Descendants(XName.Get("attributes")).Any())
                {
                    staffPropertiesString = workingMeasure.Descendants(XName.Get("attributes")).FirstOrDefault().ToString();
                }

                if (i == 1 && workingMeasure == null)
                {
                    startNewKeySignature = doc.Descendants(XName.Get("measure"))
                                               .Where(e => e.Attribute(XName.Get("number")).Value == i.ToString())
                                               .FirstOrDefault(e => e.Descendants(XName.Get("direction")).Any())
                                               .Descendants(XName.Get("direction"))
                                               .FirstOrDefault()
                                               .ToString();
                }
                else if (workingMeasure != null && workingMeasure.Descendants(XName.Get("direction")).Any())
                {
                    startNewKeySignature = workingMeasure.Descendants(XName.Get("direction")).FirstOrDefault().ToString();
                }

                if (workingMeasure != null && workingMeasure.Descendants(XName.Get("note")).Any())
                {
                    List<XElement> notes = workingMeasure.Descendants(XName.Get("note"))
                                                 .Where(e => int.Parse(e.Element(XName.Get("voice")).Value) == int.Parse(workingMeasure.Descendants(XName.Get("note")).Where(v => !v.Descendants(XName.Get("grace")).Any()).FirstOrDefault().Descendants(XName.Get("voice")).FirstOrDefault().Value))
                                                 .ToList();

                    var duration = 0;
                    notes.Where(e => !e.Descendants(XName.Get("grace")).Any() && !e.Descendants(XName.Get("chord")).Any()).ToList().ForEach(e => duration += int.Parse(e.Element(XName.Get("duration")).Value));

                    restMeasure =
                            $@"<note>
                                    <rest measure='yes' />
                                        <duration> {duration} </duration>
                                    <voice>1</voice>
                                </note>";
                }

                if (workingMeasure != null && workingMeasure.Descendants(XName.Get("barline")).Any())
                {
                    workingMeasure.Descendants(XName.Get("barline")).ToList().ForEach(e => { if (e.Elements(XName.Get("ending")).Any() && e.Element(XName.Get("ending")).Attributes(XName.Get("type")).Any() && e.Element(XName.Get("ending")).Attribute(XName.Get("type")).Value == "start") { startBarline = e.ToString(); } else { endBarline = e.ToString(); } });
                }

                measures.Add(XElement.Parse($@"<measure number='{i}'>
                                                                {staffPropertiesString}
                                                                {startNewKeySignature}
                                                                {startBarline}
                                                                {restMeasure}
                                                                {endBarline} 
                                                            </measure>"));

                // Every measure uses the same answer, whatever its staff count.
                var answer = answers;

                // StaffChoice is 1-based over document order, so each measure number needs at
                // least that many single-staff measures or the indexer throws.
                var selectedStaff = concurrentMeasures[answer.StaffChoice - 1];

                newXMLPart.Add(selectedStaff);
                var noteSets = GetNoteSets(selectedStaff, 15);

                var chosenNotes = new List<XElement>();
                var removedNotes = new List<XElement>();

                var staffspace_mstaff = newXMLPart.Descendants(XName.Get("measure")).FirstOrDefault(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value) == i);

                var subStaffNotes_mstaff = GetNoteSets(staffspace_mstaff, 15);


                int lastUsedVoice = -1;
                var hasChord = false;

                foreach (var set in noteSets)
                {
                    var hph = answer.Harmonies.FirstOrDefault((e) => e.Part == set.Value.Count());
                    if ((hph != null && hph.Choice > 0) || hasChord)
                    {
                        // Notes are ranked by pitch: highest octave first, then step from B down
                        // to C through NoteOrder. A note without pitch gets octave 0
                        // (Convert.ToInt32 of null) and rank -1. Alterations are ignored, so C4
                        // and C#4 tie and keep their x order. For example, E4, C5, G4 order as C5,
                        // G4, E4, and Choice 1 picks C5.
                        var formattedSet = set.Value.ToList().OrderByDescending(e => Convert.ToInt32(e.Element(XName.Get("pitch"))?.Element(XName.Get("octave"))?.Value))
                                                       .ThenByDescending(e => NoteOrder[e.Element(XName.Get("pitch"))?.Element(XName.Get("step"))?.Value.Trim().ToUpper() ?? "rest"])
                                                       .ToList();

                        var chosenNote = !hasChord ? formattedSet[hph.Choice - 1] : set.Value.FirstOrDefault();
                        hasChord = set.Value.Select(e => Convert.ToInt32(e.Element(XName.Get("duration")).Value)).Distinct().Count() > 1;
                        

                        if (lastUsedVoice == -1 || (Convert.ToInt32(chosenNote.Element(XName.Get("voice")).Value) == lastUsedVoice))
                        {
                            if (hasChord)
                            {
                                lastUsedVoice = Convert.ToInt32(chosenNote.Element(XName.Get("voice")).Value);
                            }
                            else
                            {
                                lastUsedVoice = -1;
                            }
                            if (set.Value.Descendants(XName.Get("chord")).Any())
                            {
                                chosenNotes.Add(chosenNote);
                            }
                            else
                            {
                                removedNotes.Add(chosenNote);
                            }

                            var chordlist = set.Value;
                            chordlist.Remove(chosenNote);

                            if (chordlist.Any(e => e.Descendants(XName.Get("chord")).Any()))
                            {
                                chordlist.ForEach(e => { if (!e.Elements(XName.Get("chord")).Any()) { e.AddFirst(XElement.Parse($"<chord />")); } });
                                chordlist.FirstOrDefault().Element(XName.Get("chord")).Remove();
                                chosenNote.Descendants(XName.Get("chord")).Remove();
                            }
                        }
                    }

                }
                
                lastUsedVoice = -1;
                hasChord = false;
                foreach (var set in subStaffNotes_mstaff)
                {
                    var hph = answer.Harmonies.FirstOrDefault((e) => e.Part == set.Value.Count());
                    // The same pitch ranking as the first pass, so an answer selects the same note
                    // in both the source and the copy.
                    var formattedSet = set.Value.ToList().OrderByDescending(e => Convert.ToInt32(e.Element(XName.Get("pitch"))?.Element(XName.Get("octave"))?.Value))
                                                   .ThenByDescending(e => NoteOrder[e.Element(XName.Get("pitch"))?.Element(XName.Get("step"))?.Value.Trim().ToUpper() ?? "rest"])
                                                   .ToList();
                    if ((hph != null && hph.Choice > 0) || hasChord)
                    {
                        var chosenNote = !hasChord ? formattedSet[hph.Choice - 1] : set.Value.FirstOrDefault();
                        hasChord = set.Value.Select(e => Convert.ToInt32(e.Element(XName.Get("duration")).Value)).Distinct().Count() > 1;
                        if (lastUsedVoice == -1 || (Convert.ToInt32(chosenNote.Element(XName.Get("voice")).Value) == lastUsedVoice))
                        {
                            if (hasChord)
                            {
                                lastUsedVoice = Convert.ToInt32(chosenNote.Element(XName.Get("voice")).Value);
                            }
                            else
                            {
                                lastUsedVoice = -1;
                            }
                            var notesTokeep = formattedSet.Where(e => !e.Equals(chosenNote));
                            if (set.Value.Descendants(XName.Get("chord")).Any())
                            {
                                chosenNotes.AddRange(notesTokeep);
                            }
                            else
                            {
                                removedNotes.AddRange(notesTokeep);
                            }
                        }
                        else if (set.Value.Descendants(XName.Get("chord")).Any())
                        {
                            chosenNotes.AddRange(formattedSet);
                        }
                        else
                        {
                            removedNotes.AddRange(formattedSet);
                        }
                        chosenNote.Descendants(XName.Get("chord")).Remove();

                    }
                    else if (set.Value.Descendants(XName.Get("chord")).Any())
                    {
                        chosenNotes.AddRange(formattedSet);
                    }
                    else
                    {
                        removedNotes.AddRange(formattedSet);
                    }

                }

                foreach (var n in newXMLPart.Descendants(XName.Get("grace")))
                {
                    chosenNotes.Add(n.Parent);
                }

                chosenNotes.ForEach(e =>
                {
                    e.Remove();
                });
                removedNotes.ForEach(e =>
                {
                    e.Descendants().Where(f => f.Name != XName.Get("duration") && f.Name != XName.Get("type") && f.Name != XName.Get("voice") && f.Name != XName.Get("dot")).ToList().ForEach(node =>
                    {
                        node.Remove();
                    });
                    e.AddFirst(XElement.Parse("<rest/>"));
                });

                i++;
            }


            doc.Descendants(XName.Get("measure")).ToList().ForEach(e =>
            {
                var backupTags = e.Descendants(XName.Get("backup")).FirstOrDefault();
                while (backupTags != null && !backupTags.ElementsBeforeSelf().Any(c => c.Name == XName.Get("note")))
                {
                    backupTags.Remove();
                    backupTags = e.Descendants(XName.Get("backup")).FirstOrDefault();
                }
            });

            measures.Descendants(XName.Get("staves")).ToList().ForEach(e => { e.Remove(); });
            // relative-x and relative-y are removed from every element in the document, not only
            // from MP.
            doc.Descendants().ToList().Attributes(XName.Get("relative-x")).ToList().ForEach(e => e.Remove());
            doc.Descendants().ToList().Attributes(XName.Get("relative-y")).ToList().ForEach(e => e.Remove());

            // MusicXML expects cue at the start of a note and duration right after the pitch or
            // rest. Chord elements added with AddFirst and rests built above can upset that order,
            // so each note is reordered here.
            doc.Descendants(XName.Get("note")).ToList().ForEach(e =>
            {
                var duration = e.Element(XName.Get("duration"));
                if(duration != null)
                {
                    duration.Remove();
                    // Every note with a duration must have a rest or pitch child, or First throws.
                    e.Elements().First(f => f.Name == XName.Get("rest") || f.Name == XName.Get("pitch")).AddAfterSelf(duration);
                }

                var cue = e.Element(XName.Get("cue"));
                if(cue != null)
                {
                    cue.Remove();
                    e.AddFirst(cue);
                }
            });

            // All harmony elements, the chord symbols, are dropped from every part.
            doc.Descendants(XName.Get("harmony")).Remove();

            return doc;
        }
        #endregion

        #region Coords Utils


        /// <summary>
        /// Wraps a list of note elements as one group.
        /// </summary>
        public class ChordSet
        {
            public List<XElement> Notes { get; set; }
        }

        #endregion

        #region DocumentUtils
        /// <summary>
        /// Splits a score whose parts all have two or more staves into one part per staff. The
        /// first multi-staff part is copied once for each staff beyond the first, giving ids P2, P3
        /// and so on. Each part P{i} then keeps only notes on staff i and clefs numbered i, and the
        /// last value of its staffspace comments is rewritten to i. Afterwards no staff or staves
        /// element remains, so GetOrderedStaffList returns every part.
        /// </summary>
        public void RemoveGrandStaff(XDocument doc)
        {
            // Max needs at least one staves element; callers come here only when no single-staff
            // part exists, which means every part has one.
            var maxStaffCount = doc.Descendants(XName.Get("staves")).Max(e => Convert.ToInt32(e.Value));

            var partList = doc.Descendants(XName.Get("part-list")).FirstOrDefault();

            // The original part must have id P1, since the second loop looks parts up by P{i}.
            var lastPart = doc.Descendants(XName.Get("part")).FirstOrDefault(e => e.Descendants(XName.Get("staves")).Any() && Convert.ToInt16(e.Descendants(XName.Get("staves")).FirstOrDefault().Value) > 1);

            for (int j = 2; j <= maxStaffCount; j++)
            {
                partList.Add(XElement.Parse($@"<score-part id='P{j}'>
                                                          <part-name>Part {j}</part-name>
                                                        </score-part>"
                                                              ));
                // Passing the part to its own AddAfterSelf inserts a copy, because the element
                // already has a parent.
                lastPart.AddAfterSelf(lastPart);

                // The copy sits right after lastPart and still has staves above 1, so
                // LastOrDefault finds it when no later multi-staff part exists. With staves 3, the
                // document ends up with parts P1, P2 and P3 and the part list gains "Part 2" and
                // "Part 3".
                var newPart = doc.Descendants(XName.Get("part")).LastOrDefault(e => e.Descendants(XName.Get("staves")).Any() && Convert.ToInt16(e.Descendants(XName.Get("staves")).FirstOrDefault().Value) > 1);

                newPart.Attribute(XName.Get("id")).SetValue($"P{j}");

                lastPart = newPart;
            }

            for (int i = 1; i <= maxStaffCount; i++)
            {
                var thisPart = doc.Descendants(XName.Get("part")).FirstOrDefault(e => e.Attribute(XName.Get("id")).Value == ($"P{i}"));

                // Notes whose staff element is not i are removed; notes without a staff element
                // stay in every part.
                thisPart.Descendants(XName.Get("note")).Where(e => e.Descendants(XName.Get("staff")).Any(n => n.Value != $"{i}")).ToList().ForEach(f =>
                {
                    f.Remove();
                });

                var comments = thisPart.DescendantNodes().Where(e => e is XComment && ((XComment)e).Value.Contains("staffspace")).ToList();

                // Each clef needs a number attribute; clefs for other staves are dropped.
                thisPart.Descendants(XName.Get("clef")).Where(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value) != i).ToList().ForEach(f =>
                {
                    f.Remove();
                });

                comments.ForEach((ss) =>
                {
                    var temp = ((XComment)ss).Value;

                    // The text from just after the last comma up to the last ')' is replaced by i,
                    // so "staffspace(120,45,2)" in P1 becomes "staffspace(120,45,1)" and
                    // GetStaffSpaceFromMeasure gives 1 in P1 and 2 in P2.
                    var index = temp.LastIndexOf(',') + 1;
                    var length = temp.LastIndexOf(')');
                    temp = temp.Remove(index, length - index);
                    temp = temp.Insert(index, $"{i}");
                    ((XComment)ss).Value = temp;
                });
            }


            // The single clef left in each part is renumbered 1 to match a one-staff part.
            doc.Descendants(XName.Get("clef")).Where(e => Convert.ToInt32(e.Attribute(XName.Get("number")).Value) > 1).ToList().ForEach(f =>
            {
                f.Attribute(XName.Get("number")).SetValue(1);
            });


            // With one staff per part, staff and staves markers are removed throughout the
            // document.
            doc.Descendants(XName.Get("staff")).ToList().ForEach(e =>
            {
                e.Remove();
            });
            doc.Descendants(XName.Get("staves")).ToList().ForEach(e =>
            {
                e.Remove();
            });
        }
        /// <summary>
        /// Replaces every direction in the document, not only tempo marks, with one metronome
        /// direction per part, placed right after the attributes of that part's first measure; a
        /// part whose first measure has no attributes gets none. Tempo 120 with the default unit
        /// writes beat-unit quarter and per-minute 120.
        /// </summary>
        public void SetGlobalTempo(XDocument doc, int tempo, string beatUnit = "quarter")
        {
            try
            {
                //Remove pre-existing BPM
                doc.Descendants(XName.Get("direction")).Remove();

                //Add desired bpm into each part
                doc.Descendants(XName.Get("part")).ToList().ForEach(f =>
                {
                    // The element is built inside the loop, so each part gets its own instance.
                    var metronome = new XElement("direction", new XElement("direction-type", new XElement("metronome",
                                                                                                   new XElement("beat-unit", beatUnit),
                                                                                                   new XElement("per-minute", tempo)
                                                                                                    )));

                    f.Element(XName.Get("measure"))?.Element(XName.Get("attributes"))?.AddAfterSelf(metronome);
                });
            }
            catch (Exception e)
            {
                // Any exception is logged and not rethrown; directions already removed before the
                // failure stay removed.
                Logger.Log("Failed to set global tempo, Bad music scan", e);

            }
        }
        #endregion

        /// <summary>
        /// Ranks step letters within an octave from C lowest to B highest, with rest below them
        /// all, for pitch ordering in GenerateAutoMappedXml_Old; any other key throws
        /// KeyNotFoundException.
        /// </summary>
        readonly Dictionary<string, int> NoteOrder = new Dictionary<string, int>
                                                                {
                                                                    {"rest", -1},
                                                                    { "C", 0},
                                                                    { "D", 1},
                                                                    { "E", 2},
                                                                    { "F", 3},
                                                                    { "G", 4},
                                                                    { "A", 5},
                                                                    { "B", 6}
                                                                };
    }
}
