/*
 * Raises or lowers the security level stored in an application configuration after checking a
 * password. The constructor refuses a null configuration. ChangeAuthorityLevel then writes the new
 * level straight into that object's SecurityLevel, so every holder of the same configuration sees
 * the change.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using PAData;

namespace PAUIModule.AppConfigEdit
{
    /// <summary>
    /// 환경설정의 권한 레벨 변경
    /// </summary>
    public class AuthorityLevelManager
    {
        PAData.AppConfig AppConfig;
        string PASSWORD_SE_LEVEL = "<SE_LEVEL_PASSWORD>";
        string PASSWORD_BRILAVEL_LEVEL = "<MAKER_LEVEL_PASSWORD>";
        string PASSWORD_DEBUG_LEVEL = "<DEBUG_LEVEL_PASSWORD>";

        public AuthorityLevelManager(PAData.AppConfig AppConfig)
        {
            if (AppConfig == null)
            {
                throw new ArgumentNullException();
            }
            else
            {
                this.AppConfig = AppConfig;
            }
        }

        //To 설정 레벨, Password 비밀번호. 설정레벨과 비밀번호가 맞지 않으면 상세설정 접근권한 없음.
        //성공여부 리턴
        public bool ChangeAuthorityLevel(eSecurityLevel To, string Password)
        {
            // A recognised password sets the level that password grants, not To, when To does not
            // exceed that level. If To is higher, false is returned and none of the other branches
            // is tried.
            if (Password == PASSWORD_DEBUG_LEVEL)
            {
                if (To <= eSecurityLevel.Debug)
                {
                    //디버그모드인 경우 모든 접근 가능
                    AppConfig.SecurityLevel = eSecurityLevel.Debug;
                    return true;
                }
            }
            else if (Password == PASSWORD_BRILAVEL_LEVEL)
            {
                if (To <= eSecurityLevel.BrilavelSE)
                {
                    AppConfig.SecurityLevel = eSecurityLevel.BrilavelSE;
                    return true;
                }
            }
            else if (Password == PASSWORD_SE_LEVEL)
            {
                if (To <= eSecurityLevel.SE)
                {
                    AppConfig.SecurityLevel = eSecurityLevel.SE;
                    return true;
                }
            }
            else
            {
                // Without a recognised password the level can only stay the same or go down: To is
                // stored only when it is at most the current level.
                if (To <= AppConfig.SecurityLevel)
                {
                    AppConfig.SecurityLevel = To;
                    return true;
                }
            }

            return false;
        }
    }
}
