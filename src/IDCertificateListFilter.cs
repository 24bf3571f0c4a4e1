/*
 * Keeps rules that map a certificate issuer name, one for production and one for test, to a
 * display name and a weight, and filters certificates down to those whose issuer matches a rule.
 * Rules are added with newRule. Each lookup scans them in insertion order and takes the first
 * match, comparing against the test issuer when useTest is true. Failed lookups become -1 or an
 * empty name instead of exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace zentaLio
{
  internal class IDCertificateListFilter
  {
    struct dalraRenCertInfo
    {
      public string Name;
      public string Issuer;
      public string IssuerOfTest;
      public int Weight;
    }

    List<dalraRenCertInfo> Items;

    public IDCertificateListFilter()
    {
      Items = new List<dalraRenCertInfo>();
    }

    /// <summary>
    /// Throws when issuer is null or empty or when no rule matches; getWeight and getName catch
    /// both cases.
    /// </summary>
    dalraRenCertInfo getInfo(string issuer, bool useTest = true)
    {
      if (string.IsNullOrEmpty(issuer))
        throw new System.NullReferenceException("getInfo: Issuer is Null.");

      foreach (var item in Items)
      {
        if (useTest == false)
        {
          if (item.Issuer == issuer)
            return item;
        }
        else
        {
          if (item.IssuerOfTest == issuer)
            return item;
        }
      }

      throw new System.Exception("getInfo: Not Found.");
    }

    public void newRule(string name, string issuer, string issuerOfTest, int weight = 0)
    {
        dalraRenCertInfo newItem = new dalraRenCertInfo()
        {
            Name = name,
            Issuer = issuer,
            IssuerOfTest = issuerOfTest,
            Weight = weight
        };

        Items.Add(newItem);
    }

    public int getWeight(string issuer, bool useTest = true)
    {
      // -1 means no rule matched; a matching rule added with the default weight returns 0.
      int weight = -1;
      try
      {
        weight = getInfo(issuer, useTest).Weight;
      }
      catch (System.Exception) { }
      return weight;
    }

    public string getName(string issuer, bool useTest = true)
    {
      string name = string.Empty;
      try
      {
        name = getInfo(issuer, useTest).Name;
      }
      catch (System.Exception) { }
      return name;
    }

    public List<X509Certificate2> process(List<X509Certificate2> list, bool useTest)
    {
      // A certificate is kept only when its issuer finds a rule whose name is non-empty, so a rule
      // added with an empty or null name never lets a certificate through.
      return list.Where(x => !string.IsNullOrEmpty(getName(x.Issuer, useTest))).ToList();
    }
  }
}
