/*
 * Drives the user interface side of marketing banners in the monitor: it resolves banner texts
 * (filling plan, real and percentage placeholders from a balance lookup), styles and lays out
 * popup and inline banner controls, builds tray balloon titles, messages and icons, and runs the
 * click actions. A banner is shown through the layout methods, and then funcExecuteActionAsync or
 * funcExecuteNotifyClickAsync handle a click. They record the event through the optional service
 * and then store a next-show time through the data object. Show, close and hide registration write
 * timestamps and flags to the data store and to parameters. Every method is static and the class
 * keeps no mutable state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using data.fiscal.io;
using Monitor.PanelManager;
using screen.fiscal.io;
using screen.fiscal.io.SalesManager;
using srv.fiscal.io;
using util.fiscal.io;

namespace Monitor
{
    public static class clsMktBannerUiHelper
    {

        /// <summary>
        /// Border for every flat action button; it has the same RGB values as the button fore
        /// color.
        /// </summary>
        private static readonly Color consButtonBorderColor = Color.FromArgb(33, 37, 41);
        /// <summary>
        /// Placeholder names recognised in banner titles and messages, each accepted as {NAME} or
        /// {{NAME}}, in any letter case.
        /// </summary>
        private static readonly String[] consMeasureTokenNames = new String[] { "PLAN", "REAL", "PERC" };

        /// <summary>
        /// Local time with its UTC offset (zzz, as +hh:mm). Show, next-show and parameter writes
        /// all use this layout.
        /// </summary>
        public static string funcGetDateTimeStr()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        /// <summary>
        /// Banner background from the banner's hex color. A fixed light color is used when the
        /// value is empty or cannot be parsed.
        /// </summary>
        public static Color funcGetBannerBackColor(string pHex)
        {
            return funcGetColorFromHex(pHex, ColorTranslator.FromHtml("#E8F4FD"));
        }

        /// <summary>
        /// Button background from the banner's button color, falling back the same way as the
        /// banner background.
        /// </summary>
        public static Color funcGetButtonBackColor(string pHex)
        {
            return funcGetColorFromHex(pHex, ColorTranslator.FromHtml("#A8D5E5"));
        }

        public static Color funcGetButtonForeColor()
        {
            return Color.FromArgb(33, 37, 41);
        }

        /// <summary>
        /// Normalizes the hex text first. An empty result and any exception from
        /// ColorTranslator.FromHtml both return pDefault, so a bad stored color never reaches the
        /// UI as an error.
        /// </summary>
        private static Color funcGetColorFromHex(string pHex, Color pDefault)
        {
            string hex = clsMktBannerSqlHelper.funcNormalizeColorHex(pHex);
            if (clsFunction.IsEmpty(hex))
            {
                return pDefault;
            }

            try
            {
                return ColorTranslator.FromHtml(hex);
            }
            catch
            {
                return pDefault;
            }
        }

        /// <summary>
        /// Loads the banner image into the picture box. Nothing happens when any argument is null
        /// or the data layer returns no stream, and all load errors are swallowed, which leaves the
        /// previous image in place.
        /// </summary>
        public static async Task funcLoadImageAsync(PictureBox pPicture, MktBanner pBanner, clsDataMktBanner pData)
        {
            if (pPicture == null || null == pBanner || null == pData)
            {
                return;
            }

            try
            {
                MemoryStream varStream = await pData.funcGetImageAsync(pBanner);
                if (null == varStream)
                {
                    return;
                }

                // The decoded image is copied into a new Bitmap so the picture box does not depend
                // on the stream-backed image, which the using block disposes.
                using (Image varImage = Image.FromStream(varStream))
                {
                    // The old image is disposed before it is replaced, so repeated loads do not
                    // leak GDI+ handles.
                    if (null != pPicture.Image)
                    {
                        pPicture.Image.Dispose();
                    }

                    pPicture.Image = new Bitmap(varImage);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// One timestamp is taken and written both as the banner's last-show time and as the global
        /// last-show parameter, so the two values always match. The service and parameter writes
        /// are skipped when those arguments are null.
        /// </summary>
        public static async Task funcRegisterShowAsync(MktBanner pBanner, clsMktBannerService pService, clsDataMktBanner pData, clsDataParameter pParam)
        {
            if (null == pBanner || null == pData)
            {
                return;
            }

            string varDateTime = funcGetDateTimeStr();
            await pData.funcSetLastShowAsync(pBanner.mbBannerId, varDateTime);

            if (null != pService)
            {
                await pService.funcRegisterOpenAsync(pBanner.mbBannerId);
            }

            if (null != pParam)
            {
                await pParam.funcSetAsync("BANNER-LAST-SHOW-DATE", varDateTime, false, false);
            }
        }

        /// <summary>
        /// Schedules the banner's next appearance as now plus a day count. funcGetBehaviorDays
        /// derives the count from pDaysValue and falls back to pDefaultDays, so a result of 7
        /// stores the current time plus seven days. A null banner or data object writes nothing.
        /// </summary>
        public static async Task funcSetNextShowFromBehaviorAsync(MktBanner pBanner, clsDataMktBanner pData, string pDaysValue, int pDefaultDays)
        {
            if (null == pBanner || null == pData)
            {
                return;
            }

            int varDays = clsMktBannerSqlHelper.funcGetBehaviorDays(pDaysValue, pDefaultDays);
            string varNextAppear = DateTime.Now.AddDays(varDays).ToString("yyyy-MM-ddTHH:mm:sszzz");
            await pData.funcSetNextShowAsync(pBanner.mbBannerId, varNextAppear);
        }

        /// <summary>
        /// "Don't show again" path. The per-banner parameter is set to "X" only when there is a
        /// parameter store and a banner id. The next show is then pushed out by the banner's
        /// hide-appear value, or by 60 days if that value gives none.
        /// </summary>
        public static async Task funcRegisterHideAppearAsync(MktBanner pBanner, clsDataMktBanner pData, clsDataParameter pParam)
        {
            if (null == pBanner)
            {
                return;
            }

            if (null != pParam && !clsFunction.IsEmpty(pBanner.mbBannerId))
            {
                await pParam.funcSetAsync(
                    clsMktBannerMetadata.funcGetNotShowAgainParamKey(pBanner.mbBannerId),
                    "X",
                    false,
                    false);
            }

            await funcSetNextShowFromBehaviorAsync(pBanner, pData, pBanner.mbHideAppear, 60);
        }

        /// <summary>
        /// The close is registered with the service first. Then pHideAppear picks one of two
        /// next-show rules: the hide path (default 60 days, using a fresh parameter store) or the
        /// normal next-appear rule (default 1 day).
        /// </summary>
        public static async Task funcRegisterCloseAsync(
            MktBanner pBanner,
            clsMktBannerService pService,
            clsDataMktBanner pData,
            bool pHideAppear)
        {
            if (null == pBanner)
            {
                return;
            }

            if (null != pService)
            {
                await pService.funcRegisterCloseAsync(pBanner.mbBannerId);
            }

            if (pHideAppear)
            {
                await funcRegisterHideAppearAsync(pBanner, pData, new clsDataParameter());
            }
            else
            {
                await funcSetNextShowFromBehaviorAsync(pBanner, pData, pBanner.mbNextAppear, 1);
            }
        }

        /// <param name="pActionBanner">Banner do botão/clique (definição da ação).</param>
        /// <param name="pCampaignBanner">Banner completo da mídia (opcional); usado se a ação for "herdar".</param>
        /// <param name="pMktBannerId">
        /// Campanha do lead: prioriza pCampaignBanner; senão pActionBanner (herança ou ação avulsa).
        /// </param>
        public static void funcGetLeadDealContext(
            MktBanner pActionBanner,
            MktBanner pCampaignBanner,
            out string pFeatExtId,
            out string pCustomDesc,
            out string pCustomLongDesc,
            out string pMktBannerId)
        {
            // The campaign banner wins for the lead's banner id. The feature, title and message
            // fields below still prefer the action banner and fall back to this reference only
            // when the action banner's own field is empty.
            MktBanner varBannerRef = pCampaignBanner ?? pActionBanner;
            if (null == varBannerRef)
            {
                pMktBannerId = String.Empty;
            }
            else if (clsFunction.IsEmpty(varBannerRef.mbBannerId))
            {
                pMktBannerId = String.Empty;
            }
            else
            {
                pMktBannerId = varBannerRef.mbBannerId.Trim();
            }

            pFeatExtId = String.Empty;
            pCustomDesc = String.Empty;
            pCustomLongDesc = String.Empty;

            if (null != pActionBanner && !clsFunction.IsEmpty(pActionBanner.mbFeatureAction))
            {
                pFeatExtId = pActionBanner.mbFeatureAction.Trim();
            }

            // Fallback example: an action banner with no feature action and a campaign banner
            // whose feature action is " ABC " gives "ABC". When no campaign banner is given, the
            // reference is the action banner itself, so this fallback changes nothing.
            if (clsFunction.IsEmpty(pFeatExtId) && null != varBannerRef && !clsFunction.IsEmpty(varBannerRef.mbFeatureAction))
            {
                pFeatExtId = varBannerRef.mbFeatureAction.Trim();
            }

            if (null != pActionBanner && !clsFunction.IsEmpty(pActionBanner.mbTitle))
            {
                pCustomDesc = pActionBanner.mbTitle.Trim();
            }

            if (clsFunction.IsEmpty(pCustomDesc) && null != varBannerRef && !clsFunction.IsEmpty(varBannerRef.mbTitle))
            {
                pCustomDesc = varBannerRef.mbTitle.Trim();
            }

            if (null != pActionBanner && !clsFunction.IsEmpty(pActionBanner.mbMessage))
            {
                pCustomLongDesc = pActionBanner.mbMessage.Trim();
            }

            if (clsFunction.IsEmpty(pCustomLongDesc) && null != varBannerRef && !clsFunction.IsEmpty(varBannerRef.mbMessage))
            {
                pCustomLongDesc = varBannerRef.mbMessage.Trim();
            }
        }

        /// <summary>
        /// Dispatches a banner click by action type. Non-clickable types, an empty monitor command
        /// and a popup with no eligible linked banner return early and skip next-show scheduling.
        /// Every other path, including a clickable type that matches no branch, ends by scheduling
        /// the next show with a 1-day default.
        /// </summary>
        public static async Task funcExecuteActionAsync(
            Form pOwner,
            MktBanner pBanner,
            clsMktBannerService pService,
            clsDataMktBanner pData,
            MktBanner pCampaignBanner = null)
        {
            if (null == pBanner)
            {
                return;
            }

            if (!clsMktBannerMetadata.funcIsClickableAction(pBanner.mbActionType))
            {
                return;
            }

            // For links, the action is registered even when the redirect link is empty and nothing
            // opens.
            if ("LINK-ACTION".Equals(pBanner.mbActionType))
            {
                if (!clsFunction.IsEmpty(pBanner.mbRedirectLink))
                {
                    clsHelpService.funcOpenUrl(
                        pBanner.mbRedirectLink,
                        "mktbanner_" + pBanner.mbBannerId,
                        pOwner,
                        "mktbanner_link");
                }

                if (null != pService)
                {
                    await pService.funcRegisterActionAsync(pBanner.mbBannerId);
                }
            }
            else if ("WIN-ACTION".Equals(pBanner.mbActionType))
            {
                // The lead context uses the optional campaign banner, so a click from a popup can
                // credit the campaign banner that opened it.
                funcGetLeadDealContext(
                    pBanner,
                    pCampaignBanner,
                    out string varFeatExtId,
                    out string varCustomDesc,
                    out string varCustomLongDesc,
                    out string varMktBannerId);

                // The action is recorded before the modal deal form opens, because ShowDialog
                // blocks until the user closes it.
                if (null != pService)
                {
                    await pService.funcRegisterActionAsync(pBanner.mbBannerId);
                }

                using (frmSalesPayed02 varFormDeal = new frmSalesPayed02(
                    varFeatExtId,
                    varCustomDesc,
                    varCustomLongDesc,
                    true,
                    varMktBannerId))
                {
                    varFormDeal.ShowDialog(pOwner);
                }
            }
            else if ("POPUP-ACTION".Equals(pBanner.mbActionType))
            {
                if (null != pService)
                {
                    await pService.funcRegisterActionAsync(pBanner.mbBannerId);
                }

                // The linked banner is resolved after the action is recorded. A missing, non-popup
                // or locked target therefore still counts as an action, but it shows nothing and
                // skips next-show scheduling.
                MktBanner varPopupBanner = await funcOpenLinkedPopupBannerAsync(pBanner, pData);
                if (null == varPopupBanner)
                {
                    return;
                }

                // The clicked banner is passed as the popup's second argument.
                // funcShowPermanentPopupAsync passes null in that place.
                using (frmDynamicPopup varPopup = new frmDynamicPopup(varPopupBanner, pBanner))
                {
                    varPopup.ShowDialog(pOwner);
                }
            }
            else if (clsMktBannerMetadata.funcIsMonitorActionType(pBanner.mbActionType))
            {
                // Monitor action types are turned into a command string. An empty command returns
                // before anything is recorded.
                string varCommand = clsMktBannerMetadata.funcNormalizeMonitorCommand(pBanner.mbActionType);
                if (clsFunction.IsEmpty(varCommand))
                {
                    return;
                }

                if (null != pService)
                {
                    await pService.funcRegisterActionAsync(pBanner.mbBannerId);
                }

                await clsScreenGeral.funcRunMktBannerMonitorCommandAsync(pOwner, varCommand);
            }

            await funcSetNextShowFromBehaviorAsync(pBanner, pData, pBanner.mbNextAppear, 1);
        }

        /// <summary>
        /// Follows the source banner's popup link. It returns null when there is no link id, the
        /// banner is not found, its location is not "POPUP", or it is locked. A null data object is
        /// replaced by a new instance, so callers may omit it.
        /// </summary>
        public static async Task<MktBanner> funcOpenLinkedPopupBannerAsync(MktBanner pSourceBanner, clsDataMktBanner pData)
        {
            if (null == pSourceBanner)
            {
                return null;
            }

            if (null == pData)
            {
                pData = new clsDataMktBanner();
            }

            string varNextBannerId = pSourceBanner.mbPopupBannerId;
            if (clsFunction.IsEmpty(varNextBannerId))
            {
                return null;
            }

            MktBanner pLinkedBanner = await pData.funcGetItemByBannerIdAsync(varNextBannerId.Trim());
            if (null == pLinkedBanner)
            {
                return null;
            }

            if (!"POPUP".Equals(pLinkedBanner.mbLocal))
            {
                return null;
            }

            if (!funcIsBannerEligibleToShow(pLinkedBanner))
            {
                return null;
            }

            return pLinkedBanner;
        }

        /// <summary>
        /// Eligibility here only means the banner is not locked according to the metadata rules.
        /// </summary>
        private static bool funcIsBannerEligibleToShow(MktBanner pBanner)
        {
            return !clsMktBannerMetadata.funcIsMktLocked(pBanner);
        }

        /// <summary>
        /// Case-insensitive scan for any known placeholder. It lets callers skip the balance lookup
        /// for texts without tokens. Text holding "{{plan}}" matches on the first check.
        /// </summary>
        private static bool funcHasMeasureTokens(string pText)
        {
            if (clsFunction.IsEmpty(pText))
            {
                return false;
            }

            foreach (string varName in consMeasureTokenNames)
            {
                if (pText.IndexOf("{{" + varName + "}}", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }

                if (pText.IndexOf("{" + varName + "}", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rounds half away from zero before converting, so 12.5 gives "13", -2.5 gives "-3" and
        /// 12.4 gives "12". Convert.ToInt64 throws for values outside the long range.
        /// </summary>
        private static string funcFormatMeasureInt(decimal pValue)
        {
            return Convert.ToInt64(Math.Round(pValue, MidpointRounding.AwayFromZero)).ToString();
        }

        /// <summary>
        /// Empty text gives String.Empty. A null balance returns the text unchanged, so
        /// placeholders stay visible as typed when no measure is configured or the lookup returned
        /// nothing.
        /// </summary>
        private static string funcApplyMeasureTokens(string pText, clsBalanceService.BalanceModel pBalance)
        {
            if (clsFunction.IsEmpty(pText))
            {
                return String.Empty;
            }

            if (null == pBalance)
            {
                return pText;
            }

            string varText = pText;
            varText = funcReplaceMeasureToken(varText, "PLAN", funcFormatMeasureInt(pBalance.TotalPlan));
            varText = funcReplaceMeasureToken(varText, "REAL", funcFormatMeasureInt(pBalance.TotalReal));
            varText = funcReplaceMeasureToken(varText, "PERC", funcFormatMeasureInt(pBalance.TotalPerc));
            return varText;
        }

        private static string funcReplaceMeasureToken(string pText, string pTokenName, string pValue)
        {
            if (clsFunction.IsEmpty(pText))
            {
                return pText;
            }

            // Double braces must be replaced before single ones. In the other order, "{{PLAN}}"
            // would become "{42}" with the outer braces left over.
            string varText = Regex.Replace(pText, "\\{\\{" + pTokenName + "\\}\\}", pValue, RegexOptions.IgnoreCase);
            varText = Regex.Replace(varText, "\\{" + pTokenName + "\\}", pValue, RegexOptions.IgnoreCase);
            return varText;
        }

        /// <summary>
        /// Calls the balance service only when the title or message holds a placeholder and the
        /// banner has a non-blank measure id. Otherwise it returns null, which leaves the texts
        /// untouched downstream.
        /// </summary>
        private static async Task<clsBalanceService.BalanceModel> funcGetMeasureBalanceForTextsAsync(MktBanner pBanner, string pTitle, string pMessage)
        {
            if (null == pBanner)
            {
                return null;
            }

            if (!funcHasMeasureTokens(pTitle) && !funcHasMeasureTokens(pMessage))
            {
                return null;
            }

            string varMeasureExtId = clsFunction.funcGetValue(pBanner.mbMeasureExtId, String.Empty).Trim();
            if (clsFunction.IsEmpty(varMeasureExtId))
            {
                return null;
            }

            clsBalanceService varBalanceService = new clsBalanceService();
            return await varBalanceService.funcGetBalanceAsync(varMeasureExtId);
        }

        /// <summary>
        /// Trims the title and message, fetches at most one balance for both, and applies it to
        /// each. A null banner gives the empty result object.
        /// </summary>
        public static async Task<MktBannerResolvedTexts> funcResolveBannerTextsAsync(MktBanner pBanner)
        {
            if (null == pBanner)
            {
                return MktBannerResolvedTexts.funcEmpty();
            }

            string varRawTitle = clsFunction.IsEmpty(pBanner.mbTitle) ? String.Empty : pBanner.mbTitle.Trim();
            string varRawMessage = clsFunction.IsEmpty(pBanner.mbMessage) ? String.Empty : pBanner.mbMessage.Trim();
            clsBalanceService.BalanceModel varBalance = await funcGetMeasureBalanceForTextsAsync(
                pBanner,
                varRawTitle,
                varRawMessage);

            return new MktBannerResolvedTexts(
                funcApplyMeasureTokens(varRawTitle, varBalance),
                funcApplyMeasureTokens(varRawMessage, varBalance));
        }

        /// <summary>
        /// Opens a popup banner by id on its own, with no source banner. Blank ids, unknown
        /// banners, non-popup banners and locked banners are ignored.
        /// </summary>
        public static async Task funcShowPermanentPopupAsync(Form pOwner, string pBannerId)
        {
            if (clsFunction.IsEmpty(pBannerId))
            {
                return;
            }

            clsDataMktBanner varData = new clsDataMktBanner();
            MktBanner pBanner = await varData.funcGetItemByBannerIdAsync(pBannerId.Trim());

            if (null == pBanner || !"POPUP".Equals(pBanner.mbLocal))
            {
                return;
            }

            if (!funcIsBannerEligibleToShow(pBanner))
            {
                return;
            }

            using (frmDynamicPopup varPopup = new frmDynamicPopup(pBanner, null))
            {
                // An owner that is null or hidden is not used as the dialog owner, so the popup
                // opens unowned rather than tied to an invisible window.
                if (null == pOwner || !pOwner.Visible)
                {
                    varPopup.ShowDialog();
                }
                else
                {
                    varPopup.ShowDialog(pOwner);
                }
            }
        }

        /// <summary>
        /// Popup caption: the trimmed title, or the fixed application name when there is no banner
        /// or title.
        /// </summary>
        public static string funcGetPopupTitle(MktBanner pBanner)
        {
            if (null == pBanner || clsFunction.IsEmpty(pBanner.mbTitle))
            {
                return "Fiscal.io Monitor";
            }

            return pBanner.mbTitle.Trim();
        }

        /// <summary>
        /// Metadata decides whether the action button shows. A hidden button is left without new
        /// text or colors.
        /// </summary>
        public static void funcApplyPopupButton(Button pButton, MktBanner pBanner)
        {
            if (null == pButton || null == pBanner)
            {
                return;
            }

            bool varShowAction = clsMktBannerMetadata.funcShouldShowActionButton(pBanner);

            pButton.Visible = varShowAction;
            if (!varShowAction)
            {
                return;
            }

            funcApplyActionButtonAppearance(
                pButton,
                clsMktBannerMetadata.funcGetActionButtonText(pBanner),
                pBanner.mbButtonColor);
        }

        /// <summary>
        /// Must run after funcApplyPopupButton, since a hidden button is skipped. Any current image
        /// is detached before it is disposed, so the button never holds a disposed image. A missing
        /// icon or a load error leaves the button with no image.
        /// </summary>
        public static async Task funcApplyPopupButtonIconAsync(Button pButton, MktBanner pBanner, clsDataMktBanner pData)
        {
            if (pButton == null || !pButton.Visible || pBanner == null || pData == null)
            {
                return;
            }

            if (pButton.Image != null)
            {
                Image varCurrent = pButton.Image;
                pButton.Image = null;
                varCurrent.Dispose();
            }

            if (clsFunction.IsEmpty(pBanner.mbButtonIcon))
            {
                return;
            }

            try
            {
                MemoryStream varStream = await pData.funcGetButtonIconAsync(pBanner);
                if (varStream == null)
                {
                    return;
                }

                using (Image varImage = Image.FromStream(varStream))
                {
                    // The 16x16 icon is drawn on a 22-pixel-wide bitmap (16 plus the 6-pixel gap).
                    // The transparent strip on the right spaces the image from the centered text.
                    pButton.Image = funcScaleIcon(varImage, consButtonIconSize, consButtonIconSize, consButtonIconTextGap);
                    pButton.TextImageRelation = TextImageRelation.ImageBeforeText;
                    pButton.ImageAlign = ContentAlignment.MiddleLeft;
                    pButton.TextAlign = ContentAlignment.MiddleCenter;
                    // The flat style is applied again with the button's current back color, so
                    // hover and press colors match after the image change.
                    funcApplyActionButtonFlatStyle(pButton, pButton.BackColor);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies text, colors and flat style and clears any image. Any icon must therefore be
        /// applied after this call, or it is removed.
        /// </summary>
        public static void funcApplyActionButtonAppearance(Button pButton, string pButtonText, string pButtonColorHex)
        {
            if (null == pButton)
            {
                return;
            }

            pButton.Text = pButtonText;
            Color varBackColor = funcGetButtonBackColor(pButtonColorHex);
            pButton.BackColor = varBackColor;
            pButton.ForeColor = funcGetButtonForeColor();
            // Visual styles are turned off so the custom BackColor actually paints.
            pButton.UseVisualStyleBackColor = false;
            funcApplyActionButtonFlatStyle(pButton, varBackColor);
            pButton.Image = null;
            pButton.TextAlign = ContentAlignment.MiddleCenter;
        }

        private static void funcApplyActionButtonFlatStyle(Button pButton, Color pBackColor)
        {
            if (null == pButton)
            {
                return;
            }

            pButton.FlatStyle = FlatStyle.Flat;
            pButton.FlatAppearance.BorderSize = 1;
            pButton.FlatAppearance.BorderColor = consButtonBorderColor;
            // Hover, pressed and checked colors equal the normal back color, so the button does
            // not change color on interaction.
            pButton.FlatAppearance.MouseOverBackColor = pBackColor;
            pButton.FlatAppearance.MouseDownBackColor = pBackColor;
            pButton.FlatAppearance.CheckedBackColor = pBackColor;
        }

        /// <summary>
        /// Returns a new ARGB bitmap sized (pWidth + gap) x pHeight with the source scaled into the
        /// left pWidth x pHeight area. A negative gap is treated as 0. The caller owns and disposes
        /// the result.
        /// </summary>
        private static Bitmap funcScaleIcon(Image pSource, int pWidth, int pHeight, int pTextGap = 0)
        {
            int varTextGap = Math.Max(0, pTextGap);
            Bitmap varResult = new Bitmap(pWidth + varTextGap, pHeight, PixelFormat.Format32bppArgb);
            using (Graphics varGraphics = Graphics.FromImage(varResult))
            {
                varGraphics.Clear(Color.Transparent);
                varGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                varGraphics.SmoothingMode = SmoothingMode.HighQuality;
                varGraphics.DrawImage(pSource, 0, 0, pWidth, pHeight);
            }

            return varResult;
        }

        public static void funcApplyPopupLayout(
            Label pTitleBar,
            Button pDismissButton,
            LinkLabel pDontShowAgain,
            Button pActionButton,
            Panel pFooter,
            MktBanner pBanner,
            PictureBox pImage = null)
        {
            if (null == pBanner)
            {
                return;
            }

            if (null != pTitleBar)
            {
                pTitleBar.Text = funcGetPopupTitle(pBanner);
            }

            // The action button is set up first because the footer decision below reads its
            // Visible state.
            funcApplyPopupButton(pActionButton, pBanner);

            bool varShowPopupDismiss = clsMktBannerMetadata.funcShouldShowPopupDismiss(pBanner);
            if (null != pDismissButton)
            {
                pDismissButton.Visible = varShowPopupDismiss;
            }

            if (null != pDontShowAgain)
            {
                pDontShowAgain.Visible = varShowPopupDismiss;
            }

            if (null == pFooter)
            {
                return;
            }

            // The footer shows when dismiss controls show or the action button is visible. When
            // neither applies it is hidden and no layout is done.
            bool varShowFooter = varShowPopupDismiss;
            if (!varShowFooter && null != pActionButton && pActionButton.Visible)
            {
                varShowFooter = true;
            }

            pFooter.Visible = varShowFooter;
            if (!varShowFooter)
            {
                return;
            }

            // With dismiss controls, the footer is 67 pixels tall and the button is pinned
            // top-right. With only the action button, it is 62 pixels tall and the button is
            // centered.
            pFooter.Height = varShowPopupDismiss ? 67 : 62;
            funcLayoutPopupActionButton(pActionButton, pFooter, !varShowPopupDismiss);

            // The image fills the space between the 31-pixel top offset and the footer. For
            // example, a 400-pixel client height with a 67-pixel footer gives a 302-pixel image.
            // Negative results are clamped to 0.
            if (null != pImage && pFooter.Parent is Form varHost)
            {
                pImage.Top = 31;
                pImage.Height = Math.Max(0, varHost.ClientSize.Height - 31 - pFooter.Height);
            }
        }

        private static void funcLayoutPopupActionButton(Button pActionButton, Panel pFooter, bool pCenterInFooter)
        {
            if (null == pActionButton || null == pFooter || !pActionButton.Visible)
            {
                return;
            }

            if (pCenterInFooter)
            {
                pActionButton.Anchor = AnchorStyles.None;
                // Centering example: a 600-pixel-wide footer and a 120-pixel button give Left =
                // 240. Anchor None keeps that relative spot when the footer resizes.
                pActionButton.Left = Math.Max(0, (pFooter.ClientSize.Width - pActionButton.Width) / 2);
                pActionButton.Top = Math.Max(0, (pFooter.ClientSize.Height - pActionButton.Height) / 2);
                return;
            }

            pActionButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Fixed top-right spot used when the dismiss controls share the footer.
            pActionButton.Location = new Point(495, 10);
        }

        public static void funcApplyPopupImage(PictureBox pPicture, MktBanner pBanner)
        {
            if (null == pPicture || null == pBanner)
            {
                return;
            }

            // The image is clickable only for a link action with a non-empty redirect link, the
            // same rule as funcIsBannerLinkClick.
            bool varIsClickable = "LINK-ACTION".Equals(pBanner.mbActionType);
            if (varIsClickable && clsFunction.IsEmpty(pBanner.mbRedirectLink))
            {
                varIsClickable = false;
            }

            pPicture.Cursor = varIsClickable ? Cursors.Hand : Cursors.Default;
        }

        /// <summary>
        /// Inline banner layout. It resolves the placeholder texts, hides a label whose text is
        /// empty instead of leaving a blank gap, sets up the action button, and marks the link
        /// targets.
        /// </summary>
        public static async Task funcApplyBannerLayoutAsync(
            Label pTitle,
            Label pMessage,
            Button pActionButton,
            PictureBox pPicture,
            MktBanner pBanner)
        {
            if (null == pBanner)
            {
                return;
            }

            MktBannerResolvedTexts varTexts = await funcResolveBannerTextsAsync(pBanner);
            bool varHasTitle = !clsFunction.IsEmpty(varTexts.Title);
            bool varHasMessage = !clsFunction.IsEmpty(varTexts.Message);

            if (null != pTitle)
            {
                pTitle.Text = varHasTitle ? varTexts.Title : String.Empty;
                pTitle.Visible = varHasTitle;
            }

            if (null != pMessage)
            {
                pMessage.Text = varHasMessage ? varTexts.Message : String.Empty;
                pMessage.Visible = varHasMessage;
            }

            funcApplyPopupButton(pActionButton, pBanner);
            funcApplyBannerLinkTargets(pPicture, pTitle, pMessage, pBanner);
        }

        /// <summary>
        /// True only for a link action with a non-empty redirect link. Both cursor and link-color
        /// styling depend on this.
        /// </summary>
        public static bool funcIsBannerLinkClick(MktBanner pBanner)
        {
            if (null == pBanner)
            {
                return false;
            }

            if (!"LINK-ACTION".Equals(pBanner.mbActionType))
            {
                return false;
            }

            if (clsFunction.IsEmpty(pBanner.mbRedirectLink))
            {
                return false;
            }

            return true;
        }

        public static void funcApplyBannerLinkTargets(
            PictureBox pPicture,
            Label pTitle,
            Label pMessage,
            MktBanner pBanner)
        {
            // A null banner counts as not clickable, so controls get the default cursor and the
            // default text color.
            bool varIsClickable = funcIsBannerLinkClick(pBanner);
            Cursor varCursor = varIsClickable ? Cursors.Hand : Cursors.Default;
            Color varForeColor = varIsClickable
                ? Color.FromArgb(14, 74, 204)
                : Color.FromArgb(33, 37, 41);

            if (null != pPicture)
            {
                pPicture.Cursor = varCursor;
            }

            if (null != pTitle)
            {
                pTitle.Cursor = varCursor;
                pTitle.ForeColor = varForeColor;
            }

            if (null != pMessage)
            {
                pMessage.Cursor = varCursor;
                pMessage.ForeColor = varForeColor;
            }
        }

        /// <summary>
        /// Tray notification tags take the form prefix + banner id. funcTryParseNotifyTag reverses
        /// this.
        /// </summary>
        public const string consNotifyTagPrefix = "MKTBANNER:";
        /// <summary>
        /// The banner behind the main tray icon's "MKT-BANNER" balloon (the notice of the top
        /// area); a click on that balloon acts on this banner.
        /// </summary>
        public const string enMktBannerNotifyAreaTopo = "MKT-NOTIFY-AREATOPO";
        /// <summary>
        /// Icon edge in pixels, used for both button icons and tray icons.
        /// </summary>
        private const int consButtonIconSize = 16;
        private const int consButtonIconTextGap = 6;

        /// <summary>
        /// Frees the unmanaged icon handle created by Bitmap.GetHicon in
        /// funcTryCreateNotifyIconAsync.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool DestroyIcon(IntPtr handle);

        public static string funcGetNotifyTag(string pBannerId)
        {
            return consNotifyTagPrefix + pBannerId;
        }

        /// <summary>
        /// The prefix is matched ignoring case and the rest is trimmed. For example, "mktbanner: 42
        /// " yields "42", while "MKTBANNER:" alone yields false with an empty id.
        /// </summary>
        public static bool funcTryParseNotifyTag(string pTag, out string pBannerId)
        {
            pBannerId = String.Empty;
            if (clsFunction.IsEmpty(pTag))
            {
                return false;
            }

            if (!pTag.StartsWith(consNotifyTagPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            pBannerId = pTag.Substring(consNotifyTagPrefix.Length).Trim();
            return !clsFunction.IsEmpty(pBannerId);
        }

        /// <summary>
        /// Titles longer than 40 characters become the first 37 characters plus "...", so a
        /// 50-character title comes back as 40 characters.
        /// </summary>
        public static string funcFormatNotifyTitle(string pResolvedTitle)
        {
            if (clsFunction.IsEmpty(pResolvedTitle))
            {
                return String.Empty;
            }

            if (pResolvedTitle.Length <= 40)
            {
                return pResolvedTitle;
            }

            return clsFunction.funcSubString(pResolvedTitle, 0, 37) + "...";
        }

        /// <summary>
        /// An empty message falls back to the application name, so the balloon never has empty
        /// text.
        /// </summary>
        public static string funcFormatNotifyMessage(string pResolvedMessage, string pActionType, string pButtonText)
        {
            if (clsFunction.IsEmpty(pResolvedMessage))
            {
                return "Fiscal.io Monitor";
            }

            return funcFitNotifyBalloonText(pResolvedMessage, pActionType, pButtonText);
        }

        /// <summary>
        /// The raw title is checked before resolving, so a banner without a title never triggers a
        /// balance lookup.
        /// </summary>
        public static async Task<string> funcGetNotifyTitleAsync(MktBanner pBanner)
        {
            if (pBanner == null || clsFunction.IsEmpty(pBanner.mbTitle))
            {
                return String.Empty;
            }

            MktBannerResolvedTexts varTexts = await funcResolveBannerTextsAsync(pBanner);
            return funcFormatNotifyTitle(varTexts.Title);
        }

        /// <summary>
        /// As with the title, an empty raw message returns the fallback without resolving
        /// placeholders.
        /// </summary>
        public static async Task<string> funcGetNotifyMessageAsync(MktBanner pBanner)
        {
            if (pBanner == null || clsFunction.IsEmpty(pBanner.mbMessage))
            {
                return "Fiscal.io Monitor";
            }

            MktBannerResolvedTexts varTexts = await funcResolveBannerTextsAsync(pBanner);
            return funcFormatNotifyMessage(varTexts.Message, pBanner.mbActionType, pBanner.mbButtonText);
        }

        /// <summary>
        /// Adds the button text on a new line only when the action type shows a notify button and
        /// the text is not empty. Beyond the metadata limit, no overall length cap is applied here.
        /// </summary>
        public static string funcBuildNotifyMessageBody(string pMessage, string pActionType, string pButtonText)
        {
            string varBody = clsMktBannerMetadata.funcLimitNotifyMessageBody(pMessage);
            if (clsFunction.IsEmpty(varBody))
            {
                return String.Empty;
            }

            if (!clsMktBannerMetadata.funcShouldShowNotifyButton(pActionType))
            {
                return varBody;
            }

            string varButtonText = clsMktBannerMetadata.funcGetButtonText(pButtonText);
            if (clsFunction.IsEmpty(varButtonText))
            {
                return varBody;
            }

            return varBody + "\n" + varButtonText;
        }

        /// <summary>
        /// Keeps the balloon text within 300 characters, the button line included. Example: button
        /// text of 8 characters makes a 9-character line with its newline, leaving 291 for the
        /// body. A 400-character body then becomes 288 characters plus "...", for exactly 300.
        /// </summary>
        public static string funcFitNotifyBalloonText(string pMessage, string pActionType, string pButtonText)
        {
            string varBody = clsMktBannerMetadata.funcLimitNotifyMessageBody(pMessage);
            if (!clsMktBannerMetadata.funcShouldShowNotifyButton(pActionType))
            {
                return varBody.Length <= 300
                    ? varBody
                    : clsFunction.funcSubString(varBody, 0, 297) + "...";
            }

            string varButtonText = clsMktBannerMetadata.funcGetButtonText(pButtonText);
            if (clsFunction.IsEmpty(varButtonText))
            {
                return varBody.Length <= 300
                    ? varBody
                    : clsFunction.funcSubString(varBody, 0, 297) + "...";
            }

            string varButtonLine = "\n" + varButtonText;
            const int varMaxLength = 300;
            int varBodyMaxLength = varMaxLength - varButtonLine.Length;
            // When the button line alone takes all 300 characters, only the button text is
            // returned, without its leading newline.
            if (varBodyMaxLength < 1)
            {
                return varButtonLine.TrimStart();
            }

            if (varBody.Length > varBodyMaxLength)
            {
                varBody = clsFunction.funcSubString(varBody, 0, varBodyMaxLength - 3) + "...";
            }

            return varBody + varButtonLine;
        }

        /// <summary>
        /// Makes a 16x16 tray icon from the banner image. Icon.FromHandle does not take ownership
        /// of the GetHicon handle, so the clone is returned while the finally block frees the
        /// handle with DestroyIcon. Any failure returns null.
        /// </summary>
        public static async Task<Icon> funcTryCreateNotifyIconAsync(MktBanner pBanner, clsDataMktBanner pData)
        {
            if (pBanner == null || pData == null)
            {
                return null;
            }

            try
            {
                using (MemoryStream varStream = await pData.funcGetImageAsync(pBanner))
                {
                    if (varStream == null)
                    {
                        return null;
                    }

                    using (Image varImage = Image.FromStream(varStream))
                    {
                        using (Bitmap varBitmap = new Bitmap(varImage, new Size(consButtonIconSize, consButtonIconSize)))
                        {
                            IntPtr varHandle = varBitmap.GetHicon();
                            try
                            {
                                using (Icon varRaw = Icon.FromHandle(varHandle))
                                {
                                    return (Icon)varRaw.Clone();
                                }
                            }
                            finally
                            {
                                DestroyIcon(varHandle);
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tray balloon click. Link, deal, popup and monitor types are handed to
        /// funcExecuteActionAsync with no campaign banner. Info actions are handled here, and any
        /// other type does nothing.
        /// </summary>
        public static async Task funcExecuteNotifyClickAsync(
            Form pOwner,
            MktBanner pBanner,
            clsMktBannerService pService,
            clsDataMktBanner pData,
            Action pShowMonitor)
        {
            if (pBanner == null)
            {
                return;
            }

            if ("LINK-ACTION".Equals(pBanner.mbActionType))
            {
                await funcExecuteActionAsync(pOwner, pBanner, pService, pData);
                return;
            }

            if ("WIN-ACTION".Equals(pBanner.mbActionType))
            {
                await funcExecuteActionAsync(pOwner, pBanner, pService, pData);
                return;
            }

            if ("POPUP-ACTION".Equals(pBanner.mbActionType))
            {
                await funcExecuteActionAsync(pOwner, pBanner, pService, pData);
                return;
            }

            if (clsMktBannerMetadata.funcIsMonitorActionType(pBanner.mbActionType))
            {
                await funcExecuteActionAsync(pOwner, pBanner, pService, pData);
                return;
            }

            // An info action opens its link and records the action only when a link exists.
            // Otherwise it calls the show-monitor callback, if one is given, without recording an
            // action. Both cases then schedule the next show with a 1-day default.
            if ("INFO-ACTION".Equals(pBanner.mbActionType))
            {
                if (!clsFunction.IsEmpty(pBanner.mbRedirectLink))
                {
                    clsHelpService.funcOpenUrl(
                        pBanner.mbRedirectLink,
                        "mktbanner_" + pBanner.mbBannerId,
                        pOwner,
                        "mktbanner_link");

                    if (null != pService)
                    {
                        await pService.funcRegisterActionAsync(pBanner.mbBannerId);
                    }
                }
                else if (null != pShowMonitor)
                {
                    pShowMonitor();
                }

                await funcSetNextShowFromBehaviorAsync(pBanner, pData, pBanner.mbNextAppear, 1);
            }
        }
    }
}
