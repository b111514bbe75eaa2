/*
 * Wraps one PlayerCompanyVO given at construction and exposes it read-only through VO; the
 * reference is never replaced afterwards.
 */
namespace Poker.Shared.DataModel
{
  public class PlayerCompanyModel
  {
    #region Members
    protected PlayerCompanyVO vo;
    public PlayerCompanyModel(PlayerCompanyVO companyVO)
    {
      vo = companyVO;
    }
    #endregion
    #region Accessors
    public PlayerCompanyVO VO
    {
      get { return vo; }
    }
    #endregion
  }
}
