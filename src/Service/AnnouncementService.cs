/*
 * Requests the announcement list for a game session and parses the XML reply into AnnouncementItem
 * objects added to the client's List. GetListAsnyc sets the client as the transport's Sender under
 * the command name the constructor registers, and ParseXMLGetList casts it back when the reply
 * arrives. Parsing runs under a lock on the client, building one item per Item element and adding
 * it when that element closes.
 */
using System.Threading.Tasks;
using System.Xml;
using System.IO;
namespace ElviRix.Service
{
    internal class AnnouncementService : XLiveService
    {
        protected internal AnnouncementService()
        {
            RegisterCommand("Announcement.GetList", ParseXMLGetList);
        }

        /// <summary>
        /// There are no argument checks: a null announcement or Session throws
        /// NullReferenceException before the request is sent.
        /// </summary>
        public async Task<ProcessResult> GetListAsnyc(AnnouncementClient announcement)
        {
            XLiveTransport p_tran = XLiveTransport.Create(this);
            p_tran.Sender = announcement;
            p_tran.Command = "Announcement.GetList";
            p_tran.Parameters.Add("Game_Session", announcement.Session.ID);
            p_tran.IsSecureTransport = false;
            p_tran.IsEncrypt = false;
            return await p_tran.BeginRequestAsync();
        }

        private ProcessResult ParseXMLGetList(XLiveTransport Transport, object Target)
        {
            ProcessResult result = new ProcessResult();
            string xmlStr = Target as string;
            if (xmlStr == null)
            {
                result =  ErrorHandler.MakeErrorResult(ErrorHandler.XML_FORMAT_ERROR);
                return result;
            }
            AnnouncementClient announcement = Transport.Sender as AnnouncementClient;
            if (announcement == null)
            {
                result =  ErrorHandler.MakeErrorResult(ErrorHandler.CAN_NOT_GET_ANNOUNCEMENT);
                return result;
            }
            // The lock stops two parses for the same client from appending to its List at the same
            // time. This method only adds and never clears, so entries from earlier replies stay
            // in the list.
            lock(announcement)
            {
                StringReader sr = new StringReader(xmlStr);
                XmlReader reader = XmlReader.Create(sr);
                AnnouncementItem item = null;
                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Error")
                            {
                                ErrorHandle(result, reader);
                                break;
                            }
                            else if (reader.Name == "Announcement")
                            {
                                //do nothing
                            }
                            else if (reader.Name == "Items")
                            {
                                // do nothing
                            }
                            else if (reader.Name == "Item")
                            {
                                // Each Item start begins a fresh object, and an earlier item not
                                // yet added is dropped. A self-closing <Item/> produces no
                                // EndElement node in XmlReader, so it is never added and is
                                // replaced by the next Item.
                                item = new AnnouncementItem();
                            }
                            else if (reader.Name == "ID")
                            {
                                // Field elements write into the current item. One met before any
                                // Item finds item null, throws NullReferenceException and ends in
                                // NORMAL_ERROR.
                                reader.ReadStartElement();
                                item.ID = reader.ReadContentAsString();
                            }
                            else if (reader.Name == "Publisher")
                            {
                                reader.ReadStartElement();
                                item.Publisher = reader.ReadContentAsString();
                            }
                            else if (reader.Name == "PublisherName")
                            {
                                reader.ReadStartElement();
                                item.PublisherName = reader.ReadContentAsString();
                            }
                            else if (reader.Name == "Title")
                            {
                                reader.ReadStartElement();
                                item.Title = reader.ReadContentAsString();
                            }
                            else if (reader.Name == "Text")
                            {
                                reader.ReadStartElement();
                                item.Text = reader.ReadContentAsString();
                            }
                            else if (reader.Name == "Type")
                            {
                                reader.ReadStartElement();
                                item.Type = reader.ReadContentAsString();
                            }
                            else if (reader.Name == "Level")
                            {
                                reader.ReadStartElement();
                                // Level must be integer text. If ReadContentAsInt cannot convert
                                // it, the throw turns the whole result into an error, though items
                                // added before it stay in the list.
                                item.Level = reader.ReadContentAsInt();
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            // An item is added only on its closing tag, so an Item still open when
                            // an exception occurs is not added.
                            if (reader.Name == "Item" && item != null)
                            {
                                announcement.List.Add(item);
                                item = null;
                            }
                        }
                    }
                }
                catch (XmlException e)
                {
                    // Only XmlException gets XML_DOCUMENT_ERROR; any other exception, including
                    // conversion and null-item failures, becomes NORMAL_ERROR.
                    result = ErrorHandler.MakeErrorResult(ErrorHandler.XML_DOCUMENT_ERROR);
                    result.ErrorMessage = e.Message;
                    result.InnerException = e;
                }
                catch (System.Exception e)
                {
                    result = ErrorHandler.MakeErrorResult(ErrorHandler.NORMAL_ERROR);
                    result.ErrorMessage = e.Message;
                    result.InnerException = e;
                }
            }
            return result;
        }
    }
}
