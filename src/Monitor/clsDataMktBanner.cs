using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using data.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// The marketing banners kept in the MktBanner table, their show dates, and their picture and
    /// button icon kept in DocBinary.
    /// </summary>
    public class clsDataMktBanner : clsAbsDataAccess
    {
        /// <summary>Returns null when no banner has this id.</summary>
        public async Task<MktBanner> funcGetItemByBannerIdAsync(string pBannerId)
        {
            if (clsFunction.IsEmpty(pBannerId))
            {
                return null;
            }

            var varBannerId = pBannerId.Trim();
            return (await funcGetByFilter<MktBanner>("mbBannerId = @varBannerId", pParam: new { varBannerId })).FirstOrDefault();
        }

        /// <summary>
        /// The banners of one place ("BANNER", "POPUP", "NOTIFY"), lower mbPriority first, then by
        /// id; a priority that is not a number comes last.
        /// </summary>
        public async Task<List<MktBanner>> funcGetListByLocalAsync(string pLocal)
        {
            var varLocal = clsFunction.funcGetValue(pLocal).Trim();
            List<MktBanner> varList = await funcGetByFilter<MktBanner>("mbLocal = @varLocal", pParam: new { varLocal });
            return varList
                .OrderBy(r => int.TryParse(r.mbPriority, out int varPriority) ? varPriority : int.MaxValue)
                .ThenBy(r => r.mbBannerId, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>Updates the banner, or inserts it when it is not stored yet.</summary>
        public async Task<int> funcSaveAsync(MktBanner pBanner)
        {
            int varCount = await _clsDataBase.funcExecuteAsync(funcGetUpdateSql(typeof(MktBanner)), pBanner);
            if (varCount == 0)
            {
                varCount = await _clsDataBase.funcExecuteAsync(funcGetInsertSql(typeof(MktBanner)), pBanner);
            }
            return varCount;
        }

        public async Task<int> funcSetLastShowAsync(string pBannerId, string pDateTime)
        {
            return await _clsDataBase.funcExecuteAsync("UPDATE MktBanner SET mbLastShow = @pDateTime WHERE mbBannerId = @pBannerId", new { pDateTime, pBannerId });
        }

        public async Task<int> funcSetNextShowAsync(string pBannerId, string pDateTime)
        {
            return await _clsDataBase.funcExecuteAsync("UPDATE MktBanner SET mbNextShow = @pDateTime WHERE mbBannerId = @pBannerId", new { pDateTime, pBannerId });
        }

        /// <summary>The banner's picture from the start, or null when it has none stored.</summary>
        public Task<MemoryStream> funcGetImageAsync(MktBanner pBanner)
        {
            return funcGetStoredAsync(pBanner?.mbBannerId, clsMktBannerSqlHelper.consBinaryImage, pBanner?.mbImage);
        }

        /// <summary>The button's icon from the start, or null when it has none stored.</summary>
        public Task<MemoryStream> funcGetButtonIconAsync(MktBanner pBanner)
        {
            return funcGetStoredAsync(pBanner?.mbBannerId, clsMktBannerSqlHelper.consBinaryIcon, pBanner?.mbButtonIcon);
        }

        public async Task<bool> funcHasBinaryAsync(string pBannerId, string pKind, string pUrl)
        {
            return null != await funcGetStoredAsync(pBannerId, pKind, pUrl);
        }

        /// <summary>Keeps the downloaded picture or icon of an address (once: a stored one is kept).</summary>
        public async Task<int> funcPutBinaryAsync(string pBannerId, string pKind, string pUrl, byte[] pContent)
        {
            return await funcPutBinary(clsMktBannerSqlHelper.funcGetBinaryName(pBannerId, pKind, pUrl), new MemoryStream(pContent));
        }

        private async Task<MemoryStream> funcGetStoredAsync(string pBannerId, string pKind, string pUrl)
        {
            if (clsFunction.IsEmpty(pBannerId) || clsFunction.IsEmpty(pUrl))
            {
                return null;
            }

            MemoryStream varStream = await funcGetBinary(clsMktBannerSqlHelper.funcGetBinaryName(pBannerId, pKind, pUrl));
            if (null == varStream || varStream.Length == 0)
            {
                return null;
            }

            varStream.Position = 0;
            return varStream;
        }
    }
}
