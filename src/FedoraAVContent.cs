using System;
using System.Collections.Generic;
using System.Linq;
using AVIndexer.DL;
using M7 = AVIndexer.Mpeg7.Mpeg7Type;

namespace AVIndexer
{
    /// <summary>
    /// The audiovisual content of a digital object, kept in its library as the object's MPEG-7
    /// datastream. An object with no MPEG-7 yet has one media per datastream that is not DC,
    /// RELS-EXT, MPEG-7 or PREVIEW, described by mediainfo.
    /// </summary>
    public class FedoraAVContent : IAVContent
    {
        public const string Mpeg7DataStreamId = "MPEG-7";
        private static readonly string[] _notMedia = { "DC", "RELS-EXT", Mpeg7DataStreamId, "PREVIEW" };

        private IDigitalLibrary _library;
        private DigitalObject _digitalObject;
        private string _mediaInfoPath;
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

        public List<IAVMedia> GetMediaList()
        {
            return _mediaList;
        }

        public void Load()
        {
            _mediaList.Clear();
            _creation = new Creation();
            List<DataStream> dataStreams = _digitalObject.DataStreamList;
            _hasMpeg7 = dataStreams.Exists(ds => ds.Id == Mpeg7DataStreamId);
            if (_hasMpeg7)
            {
                Read(M7.Parse(_library.GetDataStreamContent(_digitalObject.Id, Mpeg7DataStreamId)));
                return;
            }
            foreach (DataStream ds in dataStreams)
            {
                if (Array.IndexOf(_notMedia, ds.Id) < 0)
                    _mediaList.Add(new FedoraAVMedia(this, ds.Id, ds.Uri.AbsoluteUri, new MediaInfo(_mediaInfoPath, ds.Uri)));
            }
        }

        /// <summary>
        /// Writes the MPEG-7 datastream: modified if the object has one, else added as managed XML.
        /// </summary>
        public void Save()
        {
            M7 mpeg7 = new M7();
            M7.ContentEntityType entity = new M7.ContentEntityType();
            mpeg7.Description.Add(entity);
            foreach (IAVMedia media in _mediaList)
            {
                M7.MediaSegmentType av = WriteMedia(media);
                // The creation is the content's: it is written once, with the first media.
                if (entity.MultimediaContent.Count == 0)
                    av.CreationInformation = new M7.CreationInformationType { Creation = WriteCreation(_creation) };
                entity.MultimediaContent.Add(new M7.AudioVisualType { AudioVisual = av });
            }
            byte[] content = mpeg7.ToBytes();
            if (_hasMpeg7)
            {
                _library.modifyDatastream(_digitalObject.Id, Mpeg7DataStreamId, content);
            }
            else
            {
                _library.addDatastream(_digitalObject.Id, Mpeg7DataStreamId, FedoraRepository.ControlGroupManaged,
                    null, null, "Descrizione MPEG-7", true, FedoraRepository.StateActive, null,
                    FedoraRepository.ChecksumTypeDisable, null, "text/xml",
                    "Datastream MPEG-7 aggiunto tramite AVIndexer", content);
                _hasMpeg7 = true;
            }
        }

        #region Reading
        private void Read(M7 mpeg7)
        {
            foreach (M7.ContentEntityType entity in mpeg7.Description.OfType<M7.ContentEntityType>())
            {
                foreach (M7.AudioVisualType content in entity.MultimediaContent.OfType<M7.AudioVisualType>())
                {
                    M7.MediaSegmentType av = content.AudioVisual;
                    FedoraAVMedia media = new FedoraAVMedia(this, av.id, av.MediaLocator.MediaUri, new MediaInfo(av));
                    if (av.CreationInformation != null && av.CreationInformation.Creation != null)
                        _creation = ReadCreation(av.CreationInformation.Creation);
                    if (av.TemporalDecomposition != null)
                    {
                        foreach (M7.MediaSegmentType s in av.TemporalDecomposition.AudioVisualSegment)
                            media.PutSegment(ReadSegment(media, s));
                    }
                    _mediaList.Add(media);
                }
            }
        }

        private static FedoraAVSegment ReadSegment(FedoraAVMedia media, M7.MediaSegmentType s)
        {
            TimeSpan start = M7.TimeSpanOfTimePoint(s.MediaTime.MediaTimePoint);
            FedoraAVSegment segment = new FedoraAVSegment(media, s.id, start, start + M7.TimeSpan(s.MediaTime.MediaDuration));
            foreach (M7.TextAnnotationType t in s.TextAnnotation)
            {
                AVTextAnnotation textAnnotation = segment.CreateTextAnnotation(t.type);
                textAnnotation.Language = t.lang;
                foreach (object item in t.Items)
                {
                    if (item is M7.KeywordAnnotationType)
                    {
                        M7.KeywordAnnotationType k = (M7.KeywordAnnotationType)item;
                        AVKeywordAnnotation keywordAnnotation = textAnnotation.CreateKeywordAnnotation(k.lang);
                        foreach (M7.TextualType keyword in k.Keyword)
                            keywordAnnotation.GetKeywordList().Add(new AVKeyword(null, keyword.Text, keyword.lang));
                        textAnnotation.PutAnnotation(keywordAnnotation);
                    }
                    else
                    {
                        M7.TextualType f = (M7.TextualType)item;
                        textAnnotation.PutAnnotation(textAnnotation.CreateFreeTextAnnotation(f.Text, f.lang));
                    }
                }
                segment.PutTextAnnotation(textAnnotation);
            }
            return segment;
        }

        private static Creation ReadCreation(M7.CreationType c)
        {
            Creation creation = new Creation();
            foreach (M7.TextualType title in c.Title)
                creation.Title.Add(new LangText(title.lang, title.Text ?? ""));
            foreach (M7.CreatorType creator in c.Creator)
            {
                Role role = (Role)Enum.Parse(typeof(Role), creator.Role.Name.Text);
                Agent agent;
                if (creator.Agent is M7.PersonType)
                {
                    M7.PersonNameType name = ((M7.PersonType)creator.Agent).Name;
                    agent = new Person(name.FamilyName ?? "", name.GivenName ?? "");
                }
                else
                {
                    agent = new Organization(((M7.OrganizationType)creator.Agent).Name ?? "");
                }
                creation.Creator.Add(new Creator(role, agent));
            }
            foreach (M7.CreationCoordinatesType cc in c.CreationCoordinates)
            {
                Location location = creation.CreationCoordinates.Location;
                location.Name = cc.Location.Name ?? "";
                location.Region = cc.Location.Region ?? "";
                List<string> lines = cc.Location.PostalAddress.AddressLine;
                location.PostalAddress.AddressLine1 = lines.Count > 0 ? lines[0] : "";
                location.PostalAddress.AddressLine2 = lines.Count > 1 ? lines[1] : "";
                location.PostalAddress.AddressLine3 = lines.Count > 2 ? lines[2] : "";
                location.PostalAddress.PostingIdentifier = cc.Location.PostalAddress.PostingIdentifier ?? "";
                creation.CreationCoordinates.Date = cc.Date.TimePoint ?? "";
            }
            return creation;
        }
        #endregion

        #region Writing
        private static M7.MediaSegmentType WriteMedia(IAVMedia media)
        {
            IDataStream dataStream = (IDataStream)media;
            string mimeType = dataStream.MimeType.ToLower();
            string content = mimeType.StartsWith("audio/") ? "audio" : "audiovisual";
            M7.MediaSegmentType av = new M7.MediaSegmentType();
            av.id = media.Id;
            av.MediaInformation = new M7.MediaInformationType();
            av.MediaInformation.MediaProfile.Add(new M7.MediaProfileType
            {
                MediaFormat = new M7.MediaFormatType
                {
                    Content = new M7.ControlledTermUseType(Term("ContentCS", content), content),
                    FileFormat = new M7.ControlledTermUseType(Term("FileFormatCS", mimeType), mimeType)
                }
            });
            av.MediaLocator = new M7.MediaLocatorType { MediaUri = dataStream.Url };
            av.MediaTime = MediaTime(media.StartTime, media.EndTime);
            av.TemporalDecomposition = new M7.TemporalDecompositionType();
            foreach (IAVSegment segment in media.GetSegmentList())
                av.TemporalDecomposition.AudioVisualSegment.Add(WriteSegment(segment));
            return av;
        }

        private static M7.MediaSegmentType WriteSegment(IAVSegment segment)
        {
            M7.MediaSegmentType s = new M7.MediaSegmentType();
            s.id = segment.Id;
            foreach (AVTextAnnotation textAnnotation in segment.GetTextAnnotationList())
            {
                M7.TextAnnotationType t = new M7.TextAnnotationType { type = textAnnotation.Type, lang = textAnnotation.Language };
                foreach (AVAnnotation annotation in textAnnotation.GetAnnotationList())
                {
                    if (annotation is AVKeywordAnnotation)
                    {
                        M7.KeywordAnnotationType k = new M7.KeywordAnnotationType { lang = annotation.Language };
                        foreach (AVKeyword keyword in ((AVKeywordAnnotation)annotation).GetKeywordList())
                            k.Keyword.Add(new M7.TextualType(keyword.Language, keyword.Keyword));
                        t.Items.Add(k);
                    }
                    else if (annotation is AVFreeTextAnnotation)
                    {
                        t.Items.Add(new M7.TextualType(annotation.Language, ((AVFreeTextAnnotation)annotation).Text));
                    }
                }
                s.TextAnnotation.Add(t);
            }
            s.MediaTime = MediaTime(segment.StartTime, segment.EndTime);
            return s;
        }

        private static M7.CreationType WriteCreation(Creation creation)
        {
            M7.CreationType c = new M7.CreationType();
            foreach (LangText title in creation.Title)
                c.Title.Add(new M7.TextualType(title.Lang, title.Text));
            foreach (Creator creator in creation.Creator)
            {
                M7.CreatorType ct = new M7.CreatorType();
                ct.Role = new M7.ControlledTermUseType(Term("RoleCS", creator.Role.ToString().ToUpper()), creator.Role.ToString());
                if (creator.AsPerson != null)
                    ct.Agent = new M7.PersonType { Name = new M7.PersonNameType { GivenName = creator.AsPerson.GivenName, FamilyName = creator.AsPerson.FamilyName } };
                else
                    ct.Agent = new M7.OrganizationType { Name = creator.AsOrganization.Name };
                c.Creator.Add(ct);
            }
            CreationCoordinates coordinates = creation.CreationCoordinates;
            PostalAddress address = coordinates.Location.PostalAddress;
            M7.PostalAddressType postalAddress = new M7.PostalAddressType { PostingIdentifier = address.PostingIdentifier };
            postalAddress.AddressLine.AddRange(new string[] { address.AddressLine1, address.AddressLine2, address.AddressLine3 });
            c.CreationCoordinates.Add(new M7.CreationCoordinatesType
            {
                Location = new M7.PlaceType { Name = coordinates.Location.Name, Region = coordinates.Location.Region, PostalAddress = postalAddress },
                Date = new M7.TimeType { TimePoint = coordinates.Date }
            });
            return c;
        }

        private static M7.MediaTimeType MediaTime(TimeSpan start, TimeSpan end)
        {
            return new M7.MediaTimeType { MediaTimePoint = M7.MediaTimePoint(start), MediaDuration = M7.MediaDuration(end - start) };
        }

        private static string Term(string classificationScheme, string term)
        {
            return String.Format("urn:mpeg:mpeg7:cs:{0}:2001:{1}", classificationScheme, term);
        }
        #endregion
    }
}
