/*
 * Builds a certificate-selection popup from a list of certificates and subject and issuer filters,
 * storing the issuer filter in shared configuration first. It then tries to pick a certificate
 * without asking. When it picks one, it stores it in UNISideConfig.SelectedCertInfo, reports it
 * through UIResult.Popup and returns before anything is shown. Otherwise it binds a view model and
 * preselects the first entry.
 */
using CommunityToolkit.Maui.Views;
using zentaLio.shim;

namespace zentaLio;

public partial class PersonalCertSelectWindow : Popup<UIResult>
{
    public PersonalCertSelectWindow(List<CertInfo> certInfos, 
                               string subjCN,
                               string issuerCN) : this()
	{
		// A null issuerCN keeps the stored filter, a blank one clears it, and "A, B" becomes ["A",
		// "B"].
		if (issuerCN != null) {
			if (string.IsNullOrWhiteSpace(issuerCN))
                UNISideConfig.SelectIssuerCNs = [];
			else
               UNISideConfig.SelectIssuerCNs = [.. issuerCN.Split(',').Select(x => x.Trim())];
		}

		// Automatic choice runs only when dalraRenAutoChoice is false. The first certificate marked
		// Exception wins over any subject and issuer match.
		if(!UNISideConfig.dalraRenAutoChoice)
		{
			for(int i=0; i<certInfos.Count; i++)
				if(certInfos[i].Exception) {
					UNISideConfig.SelectedCertInfo = certInfos[i];
					UIResult.Popup(UNISideConfig.SelectedCertInfo);
					return;
                }

            if (subjCN != null)
            { 
                int index = certInfos.FindIndex(x =>
                {
                    return CheckCommonName(subjCN, x.SubjectDN) && CheckIssuerName(issuerCN, x.IssuerCN);
                });
                if(index>=0) {
					UNISideConfig.SelectedCertInfo = certInfos[index];
					UIResult.Popup(UNISideConfig.SelectedCertInfo);
					return;
				}
            }
        }

        PersonalCertSelectViewModel viewModel;
		viewModel = new PersonalCertSelectViewModel(certInfos);
		BindingContext = viewModel;

        if (viewModel is not null && viewModel.CertList != null)
        {
            for (int i = 0; i < viewModel.CertList.Count; i++)
            {
                CertInfo item = viewModel.CertList[i];
                // This pass runs even when automatic choice is turned off, but only takes an
                // Exception certificate whose ReachExceptedHandle is below
                // form1.ExpectedHandleCount.
                if (item.Exception && item.ReachExceptedHandle < form1.ExpectedHandleCount)
                {
                    UNISideConfig.SelectedCertInfo = item;
                    UIResult.Popup(UNISideConfig.SelectedCertInfo);
                    return;
                }
            }
			
      // An empty list leaves nothing preselected.
      if (viewModel.CertList.Count > 0)
          viewModel?.SelectItemCommand.Execute(viewModel.CertList[0]);
        }
	}


   static bool CheckIssuerName(string issuerCN, string issuerDN)
    {
        if (string.IsNullOrWhiteSpace(issuerCN))
            return true;
        // The filter text must contain the certificate's issuer, case-insensitively, so "CA One,CA
        // Two" matches the issuer "ca two". A null issuer becomes empty and always matches.
        return issuerCN.ToLower().IndexOf((issuerDN ?? string.Empty).ToLower()) >= 0;
    }
}
