/*
 * Declares callback delegate signatures: three take an untyped ArrayList of log items plus a
 * database-info object, four take a connector or gateway id, two take nothing.
 */
using System.Collections;
namespace A {
  public delegate void LF(ArrayList logItemList, BB.W dbaseInfo);
  public delegate void MD(string connectorId);
  public delegate void ND(string connectorId);
  public delegate void LD();
  public delegate void JE();
  public delegate void KE(string gatewayId);
  public delegate void LE(string gatewayId);
  public delegate void NF(ArrayList logItemList, BC.YB dbaseInfo);
  public delegate void UD(ArrayList logItemList, BB.W dbaseInfo);
}
