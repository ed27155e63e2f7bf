/*
 * Reads and writes the table that links channels to companies, and works out which sender or
 * receiver channels apply to a company. A channel whose ForAllCompanies holds any value applies
 * everywhere; any other channel applies only where a link row exists. Filters are built as text,
 * with single quotes doubled by funcQuote before each value is embedded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Monitor.clsAbsDataAccess;

namespace Monitor
{
    public class clsDataChannelFilial : clsAbsDataAccess
    {
        #region Methods

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted filter literal: a'b becomes
        /// a''b, and null becomes an empty string.
        /// </summary>
        private static string funcQuote(string pValue)
        {
            return (pValue ?? string.Empty).Replace("'", "''");
        }

        public ChannelFilial funcGetItemByKey(string pChannel, string pFilial)
        {
            try
            {
                string xFilter = "ChannelId = '" + funcQuote(pChannel) + "'";
                xFilter = xFilter + " and FilialId = '" + funcQuote(pFilial) + "'";
                // Returns the first matching link, or null when none matches.
                return funcGetByFilter<ChannelFilial>(xFilter, "", 0, 0).Result.FirstOrDefault();

            }
            catch
            {
                throw;
            }
        }

        public List<ChannelFilial> funcGetListByChannel(string pChannel)
        {
            try
            {
                string xFilter = "ChannelId = '" + funcQuote(pChannel) + "'";
                return funcGetByFilter<ChannelFilial>(xFilter, "", 0, 0).Result;

            }
            catch
            {
                throw;
            }
        }

        public List<ChannelFilial> funcGetListByFilial(string pFilial)
        {
            try
            {
                string xFilter = "FilialId = '" + funcQuote(pFilial) + "'";
                return funcGetByFilter<ChannelFilial>(xFilter, "", 0, 0).Result;

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the receiver channels for a company as an empty list rather than null when none
        /// exist. Linked channels are reloaded by their ChannelId from the link row.
        /// </summary>
        public List<Channel> funcGetActiveReceivList(string pFilial)
        {
            try
            {
                List<Channel> xReturn = new List<Channel>();
                List<Channel> xChannelList = new clsDataChannel().funcGetReceivList();

                if (xChannelList == null)
                {
                    return xReturn;
                }

                foreach (Channel xItem in xChannelList)
                {
                    if (!string.IsNullOrEmpty(xItem.ForAllCompanies))
                    {
                        xReturn.Add(xItem);
                    }
                    else
                    {
                        ChannelFilial xChannelFilial = new clsDataChannelFilial().funcGetItemByKey(xItem.ID, pFilial);

                        if (xChannelFilial != null)
                        {
                            Channel xChannel = new clsDataChannel().funcGetItemByKey(xChannelFilial.ChannelId);

                            if (xChannel != null)
                            {
                                xReturn.Add(xChannel);
                            }
                        }
                    }

                }

                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same rules as funcGetActiveReceivList, applied to sender channels. funcTaskInterface
        /// iterates this list.
        /// </summary>
        public List<Channel> funcGetActiveSenderList(string pFilial)
        {
            try
            {
                List<Channel> xReturn = new List<Channel>();
                List<Channel> xChannelList = new clsDataChannel().funcGetSenderList();

                if (xChannelList == null)
                {
                    return xReturn;
                }

                foreach (Channel xItem in xChannelList)
                {
                    if (!string.IsNullOrEmpty(xItem.ForAllCompanies))
                    {
                        xReturn.Add(xItem);
                    }
                    else
                    {
                        ChannelFilial xChannelFilial = new clsDataChannelFilial().funcGetItemByKey(xItem.ID, pFilial);

                        if (xChannelFilial != null)
                        {
                            Channel xChannel = new clsDataChannel().funcGetItemByKey(xChannelFilial.ChannelId);

                            if (xChannel != null)
                            {
                                xReturn.Add(xChannel);
                            }

                        }
                    }

                }

                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A company-wide channel is active without a lookup; otherwise a link row for this channel
        /// and company must exist.
        /// </summary>
        public bool funcIsActiveByFilial(Channel pclsChannel, string pFilial)
        {
            try
            {
                if (!string.IsNullOrEmpty(pclsChannel.ForAllCompanies))
                {
                    return true;
                }

                if (new clsDataChannelFilial().funcGetItemByKey(pclsChannel.ID, pFilial) == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        public int funcInsert(ChannelFilial pObject)
        {
            try
            {
                return funcInsertByObject(typeof(ChannelFilial), pObject);
            }
            catch
            {
                throw;
            }
        }

        public int funcUpdate(ChannelFilial pObject)
        {
            try
            {
                return funcUpdateByObject(typeof(ChannelFilial), pObject, "");
            }
            catch
            {
                throw;
            }
        }

        public int funcDelete(ChannelFilial pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(ChannelFilial), pObject);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes every company link of one channel in a single filtered delete.
        /// </summary>
        public int funcDeleteByChannel(string pChannel)
        {
            try
            {
                string xFilter = "ChannelId = '" + funcQuote(pChannel) + "'";
                return funcDeleteByFilter(typeof(ChannelFilial), xFilter);

            }
            catch
            {
                throw;
            }
        }

        #endregion Methods
    }
}
