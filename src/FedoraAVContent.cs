/*
 * Holds the audiovisual content of one repository object as a list of media plus one creation
 * record, and moves it between these in-memory objects and the object's MPEG-7 datastream. Load
 * lists the object's datastreams. If one has the MPEG-7 id, its content is fetched through the
 * library and parsed into media, segments, text annotations and the creation. Otherwise each
 * datastream outside the excluded ids becomes a media described by MediaInfo from its Uri. Save
 * rebuilds a whole MPEG-7 document from the current media list and creation, and uses the flag set
 * by Load to choose between modifying the datastream and adding it.
 */
using System;
using System.Collections.Generic;
using AVIndexer.DL;

namespace AVIndexer
{
    /// <summary>
    /// The audiovisual content of a digital object, kept in its library as the object's MPEG-7
    /// datastream. An object with no MPEG-7 yet has one media per datastream that is not DC,
    /// RELS-EXT, MPEG-7 or PREVIEW, described by mediainfo.
    /// </summary>
    public class FedoraAVContent : IAVContent
    {
        /// <summary>
        /// The one id used both to detect existing MPEG-7 in Load and as the datastream that Save
        /// writes.
        /// </summary>
        public const string Mpeg7DataStreamId = "MPEG-7";
        /// <summary>
        /// Ids that Load never turns into media. Array.IndexOf compares exactly, so a datastream
        /// named "dc" in lower case would still become a media.
        /// </summary>
        private static string[] _notMedia = { "DC", "RELS-EXT", Mpeg7DataStreamId, "PREVIEW" };

        private IDigitalLibrary _library;
        private DigitalObject _digitalObject;
        private string _mediaInfoPath;
        /// <summary>
        /// Set by Load and by a successful add in Save, and read by Save to choose modify or add.
        /// It starts false, so a Save with no Load before it tries to add the datastream.
        /// </summary>
        private bool _hasMpeg7;
        private List<IAVMedia> _mediaList = new List<IAVMedia>();
        private Creation _creation = new Creation();

        public FedoraAVContent(IDigitalLibrary library, DigitalObject digitalObject, string mediaInfoPath)
        {
            _library = library;
            _digitalObject = digitalObject;
            _mediaInfoPath = mediaInfoPath;
        }

        public Creation Creation
        {
            get { return _creation; }
            set { _creation = value; }
        }

        /// <summary>
        /// Returns the same list instance that Save writes from, so media a caller adds to or
        /// removes from it are what gets saved.
        /// </summary>
        public List<IAVMedia> GetMediaList()
        {
            return _mediaList;
        }

        public void Load()
        {
            // Load replaces the state instead of merging into it, so calling Load twice does not
            // duplicate media and keeps no creation from before.
            _mediaList.Clear();
            _creation = new Creation();
            // DataStreamList reads the object again on every access, so it is taken once and both
            // loops below use the same answer.
            List<DataStream> dataStreams = _digitalObject.DataStreamList;
            _hasMpeg7 = false;
            foreach (DataStream ds in dataStreams)
            {
                if (ds.Id == Mpeg7DataStreamId)
                    _hasMpeg7 = true;
            }
            // When MPEG-7 is present, the media come only from it; the other datastreams are
            // ignored even if they are not excluded ids.
            if (_hasMpeg7)
            {
                // The content is fetched by object id and datastream id through the library, not
                // from the datastream Uri found above.
                Read(AVIndexer.Mpeg7.Mpeg7Type.Parse(_library.GetDataStreamContent(_digitalObject.Id, Mpeg7DataStreamId)));
                return;
            }
            foreach (DataStream ds in dataStreams)
            {
                // Example: datastreams DC, RELS-EXT, PREVIEW and video1 give exactly one media,
                // video1, whose MediaInfo is taken from video1's Uri.
                if (Array.IndexOf(_notMedia, ds.Id) < 0)
                    _mediaList.Add(new FedoraAVMedia(this, ds.Id, ds.Uri.AbsoluteUri, new MediaInfo(_mediaInfoPath, ds.Uri)));
            }
        }

        /// <summary>
        /// Writes the MPEG-7 datastream: modified if the object has one, else added as managed XML.
        /// </summary>
        public void Save()
        {
            // A new document is built on each call: one ContentEntity description holding one
            // AudioVisual per media, in list order. Nothing of the stored MPEG-7 is merged in.
            AVIndexer.Mpeg7.Mpeg7Type mpeg7 = new AVIndexer.Mpeg7.Mpeg7Type();
            AVIndexer.Mpeg7.Mpeg7Type.ContentEntityType entity = new AVIndexer.Mpeg7.Mpeg7Type.ContentEntityType();
            mpeg7.Description.Add(entity);
            foreach (IAVMedia media in _mediaList)
            {
                AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType av = WriteMedia(media);
                // The creation is the content's: it is written once, with the first media.
                if (entity.MultimediaContent.Count == 0)
                {
                    av.CreationInformation = new AVIndexer.Mpeg7.Mpeg7Type.CreationInformationType();
                    av.CreationInformation.Creation = WriteCreation(_creation);
                }
                AVIndexer.Mpeg7.Mpeg7Type.AudioVisualType audioVisual = new AVIndexer.Mpeg7.Mpeg7Type.AudioVisualType();
                audioVisual.AudioVisual = av;
                entity.MultimediaContent.Add(audioVisual);
            }
            // With an empty media list no media carries the creation, so it is not written, and a
            // later Load yields an empty Creation.
            byte[] content = mpeg7.ToBytes();
            if (_hasMpeg7)
            {
                _library.modifyDatastream(_digitalObject.Id, Mpeg7DataStreamId, content);
            }
            else
            {
                // Adds a managed datastream of type text/xml that is versionable and active, with
                // checksums disabled; the null arguments are left out of the request by
                // addDatastream.
                _library.addDatastream(_digitalObject.Id, Mpeg7DataStreamId, FedoraRepository.ControlGroupManaged,
                    null, null, "Descrizione MPEG-7", true, FedoraRepository.StateActive, null,
                    FedoraRepository.ChecksumTypeDisable, null, "text/xml",
                    "Datastream MPEG-7 aggiunto tramite AVIndexer", content);
                // The flag changes only after addDatastream returns without throwing, so a second
                // Save modifies the datastream instead of adding it again.
                _hasMpeg7 = true;
            }
        }

        #region Reading
        /// <summary>
        /// Only ContentEntity descriptions and their AudioVisual contents are read, and anything
        /// else is skipped. Each AudioVisual becomes one media appended to the list, which Load has
        /// just cleared.
        /// </summary>
        private void Read(AVIndexer.Mpeg7.Mpeg7Type mpeg7)
        {
            foreach (AVIndexer.Mpeg7.Mpeg7Type.CompleteDescriptionType description in mpeg7.Description)
            {
                if (!(description is AVIndexer.Mpeg7.Mpeg7Type.ContentEntityType))
                    continue;
                foreach (AVIndexer.Mpeg7.Mpeg7Type.MultimediaContentType content in ((AVIndexer.Mpeg7.Mpeg7Type.ContentEntityType)description).MultimediaContent)
                {
                    if (!(content is AVIndexer.Mpeg7.Mpeg7Type.AudioVisualType))
                        continue;
                    AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType av = ((AVIndexer.Mpeg7.Mpeg7Type.AudioVisualType)content).AudioVisual;
                    // MediaInfo is built from the stored segment description here, not from the
                    // media file.
                    FedoraAVMedia media = new FedoraAVMedia(this, av.id, av.MediaLocator.MediaUri, new MediaInfo(av));
                    // If more than one media carries creation information, the last one read
                    // replaces the earlier ones; Save writes it with the first media only.
                    if (av.CreationInformation != null && av.CreationInformation.Creation != null)
                        _creation = ReadCreation(av.CreationInformation.Creation);
                    if (av.TemporalDecomposition != null)
                    {
                        foreach (AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType s in av.TemporalDecomposition.AudioVisualSegment)
                            media.PutSegment(ReadSegment(media, s));
                    }
                    _mediaList.Add(media);
                }
            }
        }

        /// <summary>
        /// The end is the parsed start plus the parsed duration, so a segment starting at 10 s with
        /// a 5 s duration spans 10 s to 15 s, the inverse of MediaTime below.
        /// </summary>
        private static FedoraAVSegment ReadSegment(FedoraAVMedia media, AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType s)
        {
            TimeSpan start = AVIndexer.Mpeg7.Mpeg7Type.TimeSpanOfTimePoint(s.MediaTime.MediaTimePoint);
            FedoraAVSegment segment = new FedoraAVSegment(media, s.id, start, start + AVIndexer.Mpeg7.Mpeg7Type.TimeSpan(s.MediaTime.MediaDuration));
            foreach (AVIndexer.Mpeg7.Mpeg7Type.TextAnnotationType t in s.TextAnnotation)
            {
                AVTextAnnotation textAnnotation = segment.CreateTextAnnotation(t.type);
                textAnnotation.Language = t.lang;
                // Items mix keyword annotations and free text. Any item that is not a keyword
                // annotation is cast to TextualType, so an item of another type throws
                // InvalidCastException.
                foreach (object item in t.Items)
                {
                    if (item is AVIndexer.Mpeg7.Mpeg7Type.KeywordAnnotationType)
                    {
                        AVIndexer.Mpeg7.Mpeg7Type.KeywordAnnotationType k = (AVIndexer.Mpeg7.Mpeg7Type.KeywordAnnotationType)item;
                        AVKeywordAnnotation keywordAnnotation = textAnnotation.CreateKeywordAnnotation(k.lang);
                        foreach (AVIndexer.Mpeg7.Mpeg7Type.TextualType keyword in k.Keyword)
                            keywordAnnotation.GetKeywordList().Add(new AVKeyword(null, keyword.Text, keyword.lang));
                        textAnnotation.PutAnnotation(keywordAnnotation);
                    }
                    else
                    {
                        AVIndexer.Mpeg7.Mpeg7Type.TextualType f = (AVIndexer.Mpeg7.Mpeg7Type.TextualType)item;
                        textAnnotation.PutAnnotation(textAnnotation.CreateFreeTextAnnotation(f.Text, f.lang));
                    }
                }
                segment.PutTextAnnotation(textAnnotation);
            }
            return segment;
        }

        /// <summary>
        /// Missing texts become empty strings, so the Creation returned holds no null title, name,
        /// location or date text.
        /// </summary>
        private static Creation ReadCreation(AVIndexer.Mpeg7.Mpeg7Type.CreationType c)
        {
            Creation creation = new Creation();
            foreach (AVIndexer.Mpeg7.Mpeg7Type.TextualType title in c.Title)
                creation.Title.Add(new LangText(title.lang, title.Text == null ? "" : title.Text));
            foreach (AVIndexer.Mpeg7.Mpeg7Type.CreatorType creator in c.Creator)
            {
                // The role text must match a Role member name exactly, since Enum.Parse is
                // case-sensitive here, or it throws ArgumentException. WriteCreation stores
                // Role.ToString() as this text, so saved roles read back.
                Role role = (Role)Enum.Parse(typeof(Role), creator.Role.Name.Text);
                Agent agent;
                // Any agent that is not a person is cast to an organization.
                if (creator.Agent is AVIndexer.Mpeg7.Mpeg7Type.PersonType)
                {
                    AVIndexer.Mpeg7.Mpeg7Type.PersonNameType name = ((AVIndexer.Mpeg7.Mpeg7Type.PersonType)creator.Agent).Name;
                    agent = new Person(name.FamilyName == null ? "" : name.FamilyName, name.GivenName == null ? "" : name.GivenName);
                }
                else
                {
                    string organization = ((AVIndexer.Mpeg7.Mpeg7Type.OrganizationType)creator.Agent).Name;
                    agent = new Organization(organization == null ? "" : organization);
                }
                creation.Creator.Add(new Creator(role, agent));
            }
            foreach (AVIndexer.Mpeg7.Mpeg7Type.CreationCoordinatesType cc in c.CreationCoordinates)
            {
                // The place with an electronic address holds the contacts.
                if (cc.Location.ElectronicAddress != null)
                {
                    if (cc.Location.PostalAddress != null)
                        creation.CreationCoordinates.PostalAddress = ReadPostalAddress(cc.Location.PostalAddress, new PostalAddress());
                    creation.CreationCoordinates.Phone = cc.Location.ElectronicAddress.Telephone;
                    creation.CreationCoordinates.Email = cc.Location.ElectronicAddress.Email;
                    continue;
                }
                // Every entry without an electronic address overwrites the one Location and Date,
                // so with several such entries the last one wins. WriteCreation writes exactly
                // one.
                Location location = creation.CreationCoordinates.Location;
                location.Name = cc.Location.Name == null ? "" : cc.Location.Name;
                location.Region = cc.Location.Region == null ? "" : cc.Location.Region;
                // Fills the existing postal address of the location in place. This expects a
                // postal address in the entry, which WriteCreation always writes for this place.
                ReadPostalAddress(cc.Location.PostalAddress, location.PostalAddress);
                creation.CreationCoordinates.Date = cc.Date.TimePoint == null ? "" : cc.Date.TimePoint;
            }
            return creation;
        }

        /// <summary>
        /// Fills the given address and returns it: missing lines become empty strings and lines
        /// beyond the third are dropped. For example, a single stored line gives that line, then
        /// two empty ones.
        /// </summary>
        private static PostalAddress ReadPostalAddress(AVIndexer.Mpeg7.Mpeg7Type.PostalAddressType postalAddress, PostalAddress address)
        {
            List<string> lines = postalAddress.AddressLine;
            address.AddressLine1 = lines.Count > 0 ? lines[0] : "";
            address.AddressLine2 = lines.Count > 1 ? lines[1] : "";
            address.AddressLine3 = lines.Count > 2 ? lines[2] : "";
            address.PostingIdentifier = postalAddress.PostingIdentifier == null ? "" : postalAddress.PostingIdentifier;
            return address;
        }
        #endregion

        #region Writing
        /// <summary>
        /// The media must also be an IDataStream, or the cast throws. The MIME type is lower-cased
        /// first, so "Audio/MPEG" gives content "audio" and file format "audio/mpeg", while
        /// "video/mp4" gives "audiovisual".
        /// </summary>
        private static AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType WriteMedia(IAVMedia media)
        {
            IDataStream dataStream = (IDataStream)media;
            string mimeType = dataStream.MimeType.ToLower();
            string content = mimeType.StartsWith("audio/") ? "audio" : "audiovisual";
            AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType av = new AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType();
            av.id = media.Id;
            av.MediaInformation = new AVIndexer.Mpeg7.Mpeg7Type.MediaInformationType();
            AVIndexer.Mpeg7.Mpeg7Type.MediaProfileType profile = new AVIndexer.Mpeg7.Mpeg7Type.MediaProfileType();
            profile.MediaFormat = new AVIndexer.Mpeg7.Mpeg7Type.MediaFormatType();
            profile.MediaFormat.Content = new AVIndexer.Mpeg7.Mpeg7Type.ControlledTermUseType(Term("ContentCS", content), content);
            profile.MediaFormat.FileFormat = new AVIndexer.Mpeg7.Mpeg7Type.ControlledTermUseType(Term("FileFormatCS", mimeType), mimeType);
            av.MediaInformation.MediaProfile.Add(profile);
            av.MediaLocator = new AVIndexer.Mpeg7.Mpeg7Type.MediaLocatorType();
            av.MediaLocator.MediaUri = dataStream.Url;
            av.MediaTime = MediaTime(media.StartTime, media.EndTime);
            // A temporal decomposition is always written, even when the media has no segments.
            av.TemporalDecomposition = new AVIndexer.Mpeg7.Mpeg7Type.TemporalDecompositionType();
            foreach (IAVSegment segment in media.GetSegmentList())
                av.TemporalDecomposition.AudioVisualSegment.Add(WriteSegment(segment));
            return av;
        }

        /// <summary>
        /// Annotations that are neither keyword nor free text are not written.
        /// </summary>
        private static AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType WriteSegment(IAVSegment segment)
        {
            AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType s = new AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType();
            s.id = segment.Id;
            foreach (AVTextAnnotation textAnnotation in segment.GetTextAnnotationList())
            {
                AVIndexer.Mpeg7.Mpeg7Type.TextAnnotationType t = new AVIndexer.Mpeg7.Mpeg7Type.TextAnnotationType();
                t.type = textAnnotation.Type;
                t.lang = textAnnotation.Language;
                foreach (AVAnnotation annotation in textAnnotation.GetAnnotationList())
                {
                    if (annotation is AVKeywordAnnotation)
                    {
                        AVIndexer.Mpeg7.Mpeg7Type.KeywordAnnotationType k = new AVIndexer.Mpeg7.Mpeg7Type.KeywordAnnotationType();
                        k.lang = annotation.Language;
                        foreach (AVKeyword keyword in ((AVKeywordAnnotation)annotation).GetKeywordList())
                            k.Keyword.Add(new AVIndexer.Mpeg7.Mpeg7Type.TextualType(keyword.Language, keyword.Keyword));
                        t.Items.Add(k);
                    }
                    else if (annotation is AVFreeTextAnnotation)
                    {
                        t.Items.Add(new AVIndexer.Mpeg7.Mpeg7Type.TextualType(annotation.Language, ((AVFreeTextAnnotation)annotation).Text));
                    }
                }
                s.TextAnnotation.Add(t);
            }
            s.MediaTime = MediaTime(segment.StartTime, segment.EndTime);
            return s;
        }

        private static AVIndexer.Mpeg7.Mpeg7Type.CreationType WriteCreation(Creation creation)
        {
            AVIndexer.Mpeg7.Mpeg7Type.CreationType c = new AVIndexer.Mpeg7.Mpeg7Type.CreationType();
            foreach (LangText title in creation.Title)
                c.Title.Add(new AVIndexer.Mpeg7.Mpeg7Type.TextualType(title.Lang, title.Text));
            foreach (Creator creator in creation.Creator)
            {
                AVIndexer.Mpeg7.Mpeg7Type.CreatorType ct = new AVIndexer.Mpeg7.Mpeg7Type.CreatorType();
                // The term ends in the upper-cased role name while the text keeps the enum's own
                // case, which ReadCreation parses back. For a role named Producer the term ends
                // ":PRODUCER" and the text is "Producer".
                ct.Role = new AVIndexer.Mpeg7.Mpeg7Type.ControlledTermUseType(Term("RoleCS", creator.Role.ToString().ToUpper()), creator.Role.ToString());
                // A creator with no person is taken to be an organization, and AsOrganization is
                // read without a check.
                if (creator.AsPerson != null)
                {
                    AVIndexer.Mpeg7.Mpeg7Type.PersonType person = new AVIndexer.Mpeg7.Mpeg7Type.PersonType();
                    person.Name = new AVIndexer.Mpeg7.Mpeg7Type.PersonNameType();
                    person.Name.GivenName = creator.AsPerson.GivenName;
                    person.Name.FamilyName = creator.AsPerson.FamilyName;
                    ct.Agent = person;
                }
                else
                {
                    AVIndexer.Mpeg7.Mpeg7Type.OrganizationType organization = new AVIndexer.Mpeg7.Mpeg7Type.OrganizationType();
                    organization.Name = creator.AsOrganization.Name;
                    ct.Agent = organization;
                }
                c.Creator.Add(ct);
            }
            // Two coordinates entries are always written, place and date first and contacts
            // second. ReadCreation tells them apart by the electronic address, not by their order.
            CreationCoordinates coordinates = creation.CreationCoordinates;
            AVIndexer.Mpeg7.Mpeg7Type.CreationCoordinatesType cc = new AVIndexer.Mpeg7.Mpeg7Type.CreationCoordinatesType();
            cc.Location = new AVIndexer.Mpeg7.Mpeg7Type.PlaceType();
            cc.Location.Name = coordinates.Location.Name;
            cc.Location.Region = coordinates.Location.Region;
            cc.Location.PostalAddress = WritePostalAddress(coordinates.Location.PostalAddress);
            cc.Date = new AVIndexer.Mpeg7.Mpeg7Type.TimeType();
            cc.Date.TimePoint = coordinates.Date;
            c.CreationCoordinates.Add(cc);
            // The contacts: a second place, with the postal address and an electronic address.
            AVIndexer.Mpeg7.Mpeg7Type.CreationCoordinatesType contacts = new AVIndexer.Mpeg7.Mpeg7Type.CreationCoordinatesType();
            contacts.Location = new AVIndexer.Mpeg7.Mpeg7Type.PlaceType();
            // The contacts' postal address is written only when set; ReadCreation checks for its
            // absence.
            if (coordinates.PostalAddress != null)
                contacts.Location.PostalAddress = WritePostalAddress(coordinates.PostalAddress);
            contacts.Location.ElectronicAddress = new AVIndexer.Mpeg7.Mpeg7Type.ElectronicAddressType();
            contacts.Location.ElectronicAddress.Telephone = coordinates.Phone;
            contacts.Location.ElectronicAddress.Email = coordinates.Email;
            c.CreationCoordinates.Add(contacts);
            return c;
        }

        private static AVIndexer.Mpeg7.Mpeg7Type.PostalAddressType WritePostalAddress(PostalAddress address)
        {
            AVIndexer.Mpeg7.Mpeg7Type.PostalAddressType postalAddress = new AVIndexer.Mpeg7.Mpeg7Type.PostalAddressType();
            // All three lines are always written, empty ones included, so ReadPostalAddress gets
            // three lines back.
            postalAddress.AddressLine.AddRange(new string[] { address.AddressLine1, address.AddressLine2, address.AddressLine3 });
            postalAddress.PostingIdentifier = address.PostingIdentifier;
            return postalAddress;
        }

        /// <summary>
        /// The duration is end minus start: a media from 10 s to 15 s is written with a 10 s time
        /// point and a 5 s duration. An end before the start gives a negative duration.
        /// </summary>
        private static AVIndexer.Mpeg7.Mpeg7Type.MediaTimeType MediaTime(TimeSpan start, TimeSpan end)
        {
            AVIndexer.Mpeg7.Mpeg7Type.MediaTimeType mediaTime = new AVIndexer.Mpeg7.Mpeg7Type.MediaTimeType();
            mediaTime.MediaTimePoint = AVIndexer.Mpeg7.Mpeg7Type.MediaTimePoint(start);
            mediaTime.MediaDuration = AVIndexer.Mpeg7.Mpeg7Type.MediaDuration(end - start);
            return mediaTime;
        }

        /// <summary>
        /// For example, Term("ContentCS", "audio") gives "urn:mpeg:mpeg7:cs:ContentCS:2001:audio".
        /// </summary>
        private static string Term(string classificationScheme, string term)
        {
            return String.Format("urn:mpeg:mpeg7:cs:{0}:2001:{1}", classificationScheme, term);
        }
        #endregion
    }
}
