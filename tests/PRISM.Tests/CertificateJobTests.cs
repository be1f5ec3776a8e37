/*
 * Runs the certificate view models end to end on real files. The jobs covered are CSR generation,
 * chain building in each detected input mode, PFX creation, key extraction, chain splitting and
 * certificate inspection. Each test gets a fresh folder from TestSetup.NewDir and a root,
 * intermediate and leaf chain from TestPki, which it writes in the format under test. After
 * executing the view model's command, the test reopens the output with the platform crypto APIs,
 * so file content is checked and not only the status.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PRISM.Services;
using PRISM.ViewModels;

namespace PRISM.Tests;

public class CertificateJobTests
{
    [Theory]
    [InlineData("RSA", "")]
    [InlineData("RSA", "s3cret")]
    [InlineData("ECC", "")]
    [InlineData("ECC", "s3cret")]
    public async Task CsrGenerator_WritesRequestWithSansAndKey(string keyType, string passphrase)
    {
        // Output goes to the shared application view model's save folder, a fresh one for each
        // test.
        App.ViewModel.SaveDirectory = TestSetup.NewDir();
        // The country is lower case, and the SAN lines mix DNS: and IP: prefixes with bare, padded
        // entries and a trailing newline. The assertions expect trimmed entries, bare IPs
        // recognised, an upper-case country, and DNS names listed before IP addresses.
        var vm = new CSRGeneratorViewModel
        {
            CommonName = "app.test.example", Organization = "Test", Country = "de",
            SANsText = "DNS:app.test.example\nIP:10.0.0.1\n  alt.test.example \n10.0.0.2\n",
            KeyType = keyType, EccCurve = "P-384", Passphrase = passphrase
        };

        await vm.GenerateCommand.ExecuteAsync(null);

        Assert.True(vm.IsSuccess, vm.StatusMessage);
        var (cn, sans, type, size) = CertificateService.ParseCSRInfo(vm.LastCsrPath);
        Assert.Equal("app.test.example", cn);
        Assert.Equal(["app.test.example", "alt.test.example", "10.0.0.1", "10.0.0.2"], sans);
        // RSA keys are 2048 bits; for ECC the reported size is 384, from the P-384 curve.
        Assert.Equal(keyType == "RSA" ? 2048 : 384, size);
        Assert.StartsWith(keyType == "RSA" ? "RSA" : "EC (", type);

        var keyPem = File.ReadAllText(vm.LastKeyPath);
        // The key file must be encrypted PKCS#8 exactly when a passphrase was given.
        Assert.Equal(passphrase != "", keyPem.Contains("ENCRYPTED PRIVATE KEY"));
        using AsymmetricAlgorithm key = keyType == "RSA" ? RSA.Create() : ECDsa.Create();
        if (passphrase == "") key.ImportFromPem(keyPem);
        else key.ImportFromEncryptedPem(keyPem, passphrase);
        var req = CertificateRequest.LoadSigningRequestPem(File.ReadAllText(vm.LastCsrPath), HashAlgorithmName.SHA256);
        // The CSR's public key must match the key written to the key file.
        Assert.Equal(req.PublicKey.ExportSubjectPublicKeyInfo(), key.ExportSubjectPublicKeyInfo());
        Assert.Equal("CN=app.test.example, O=Test, C=DE", req.SubjectName.Name);
    }

    [Fact]
    public void ParseCsrInfo_WithoutSans_UsesCommonNameFallback()
    {
        var dir = TestSetup.NewDir();
        // An ECC request with only a common name, here an IP string, must report that name as its
        // single SAN.
        var (csr, _) = CertificateService.GenerateCSR(new CSRParameters { CommonName = "10.1.2.3", KeyType = "ECC" });
        var path = Path.Combine(dir, "r.csr");
        File.WriteAllText(path, csr);
        Assert.Equal(["10.1.2.3"], CertificateService.ParseCSRInfo(path).SANs);
    }

    [Fact]
    public async Task ChainBuilder_SortsBundle()
    {
        var pki = new TestPki();
        var dir = TestSetup.NewDir();
        App.ViewModel.SaveDirectory = dir;
        // The bundle is written root, leaf, intermediate, so a correctly ordered output shows that
        // the builder reorders it.
        var vm = new ChainBuilderViewModel { CertFilePath = TestPki.WriteP7b(dir, "bundle.p7b", pki.Root, pki.Leaf, pki.Inter) };
        // Setting the path alone must already select bundle mode.
        Assert.Equal(ChainInputMode.P7BBundle, vm.DetectedMode);

        await vm.BuildChainCommand.ExecuteAsync(null);

        Assert.True(vm.IsSuccess, vm.StatusMessage);
        Assert.False(vm.RootMissing);
        var chain = CertificateService.LoadCertificatesFromFile(vm.OutputPath!);
        Assert.Equal([pki.Leaf.Thumbprint, pki.Inter.Thumbprint, pki.Root.Thumbprint], chain.Select(c => c.Thumbprint));
        // Archiving is on by default: the chain also lands in the working folder's .archive and the inventory.
        Assert.True(File.Exists(Path.Combine(dir, ".archive", "www.test.example", "FullChain.cer")));
        // The leaf's serial number must appear in the inventory after the build.
        Assert.Contains(InventoryStore.Load(), e => e.SerialNumber == pki.Leaf.SerialNumber);
    }

    [Fact]
    public async Task ChainBuilder_PrivateCa_UsesChosenIntermediateAndRoot()
    {
        var pki = new TestPki();
        var dir = TestSetup.NewDir();
        App.ViewModel.SaveDirectory = dir;
        // A PEM leaf without an AIA extension is classed as private-CA input, where the CA files
        // are chosen by hand.
        var vm = new ChainBuilderViewModel { CertFilePath = pki.Write(dir, "leaf.pem", TestPki.Pem(pki.Leaf)) };
        Assert.Equal(ChainInputMode.PrivateCA, vm.DetectedMode);

        await vm.BuildChainCommand.ExecuteAsync(null);
        // The first run has no root chosen, so it must stop with this message.
        Assert.False(vm.IsSuccess);
        Assert.Equal("Please select a Root CA certificate.", vm.StatusMessage);

        // Slot 1 of SubCAPaths takes the intermediate as DER while the root is PEM, so both
        // formats are read.
        vm.SubCAPaths[1] = pki.WriteDer(dir, "inter.cer", pki.Inter);
        vm.RootCAPath = pki.Write(dir, "root.pem", TestPki.Pem(pki.Root));
        await vm.BuildChainCommand.ExecuteAsync(null);

        Assert.True(vm.IsSuccess, vm.StatusMessage);
        var chain = CertificateService.LoadCertificatesFromFile(vm.OutputPath!);
        Assert.Equal([pki.Leaf.Thumbprint, pki.Inter.Thumbprint, pki.Root.Thumbprint], chain.Select(c => c.Thumbprint));
    }

    [Fact]
    public async Task ChainBuilder_PublicCa_WalksStoreThenCompletesWithRoot()
    {
        // The test CA is in no system store, so the walk stops at the leaf and reports the root missing.
        var pki = new TestPki(leafAia: true);
        var dir = TestSetup.NewDir();
        App.ViewModel.SaveDirectory = dir;
        var vm = new ChainBuilderViewModel { CertFilePath = pki.WriteDer(dir, "leaf.cer", pki.Leaf) };
        Assert.Equal(ChainInputMode.PublicCA, vm.DetectedMode);

        await vm.BuildChainCommand.ExecuteAsync(null);
        Assert.True(vm.IsSuccess, vm.StatusMessage);
        Assert.True(vm.RootMissing);

        // Supplying the root file clears RootMissing, and the rewritten output then holds two
        // certificates.
        await vm.CompleteChainAsync(pki.Write(dir, "root.pem", TestPki.Pem(pki.Root)));
        Assert.False(vm.RootMissing);
        Assert.Equal(2, CertificateService.LoadCertificatesFromFile(vm.OutputPath!).Count);
    }

    [Theory]
    [InlineData(false, null)]
    [InlineData(true, "keypass")]
    public async Task PfxGenerator_WritesPfxWithKeyAndChain(bool legacy, string? keyPassword)
    {
        var pki = new TestPki();
        var dir = TestSetup.NewDir();
        App.ViewModel.SaveDirectory = dir;
        var vm = new PFXGeneratorViewModel
        {
            ChainFilePath = pki.Write(dir, "chain.pem", TestPki.Pem(pki.Leaf, pki.Inter, pki.Root)),
            KeyFilePath = pki.WriteKey(dir, keyPassword), KeyPassword = keyPassword ?? "",
            PfxPassword = "pfxpass", UseLegacyEncryption = legacy
        };

        await vm.CreatePfxCommand.ExecuteAsync(null);

        Assert.True(vm.IsSuccess, vm.StatusMessage);
        var certs = X509CertificateLoader.LoadPkcs12Collection(File.ReadAllBytes(vm.OutputPath!), "pfxpass");
        // The PFX must hold all three chain certificates, with the private key on the leaf alone.
        Assert.Equal(3, certs.Count);
        var leaf = Assert.Single(certs, c => c.HasPrivateKey);
        Assert.Equal(pki.Leaf.Thumbprint, leaf.Thumbprint);
    }

    [Fact]
    public void CreatePfx_WrongKeyPassword_Throws()
    {
        var pki = new TestPki();
        var dir = TestSetup.NewDir();
        var chain = pki.Write(dir, "chain.pem", TestPki.Pem(pki.Leaf));
        // A key encrypted with "right" but opened with "wrong" must raise
        // InvalidOperationException with a readable message.
        var ex = Assert.Throws<InvalidOperationException>(() =>
            CertificateService.CreatePfx(chain, pki.WriteKey(dir, "right"), "wrong", "p"));
        Assert.Contains("Could not load private key", ex.Message);
    }

    [Fact]
    public async Task KeyExtractor_WritesTheLeafKey_AndReportsAWrongPassword()
    {
        var pki = new TestPki();
        var dir = TestSetup.NewDir();
        var vm = new KeyExtractorViewModel { PfxFilePath = pki.WritePfx(dir, "pw"), PfxPassword = "bad" };

        // The command parameter is the output folder. A wrong PFX password must end with IsSuccess
        // false and not throw out of the command.
        await vm.ExtractKeyCommand.ExecuteAsync(dir);
        Assert.False(vm.IsSuccess);

        vm.PfxPassword = "pw";
        await vm.ExtractKeyCommand.ExecuteAsync(dir);
        Assert.True(vm.IsSuccess, vm.StatusMessage);
        using var key = RSA.Create();
        key.ImportFromPem(File.ReadAllText(vm.OutputPath));
        // The written PEM must hold the leaf's key, checked by comparing its public half with
        // LeafKey.
        Assert.Equal(pki.LeafKey.ExportRSAPublicKey(), key.ExportRSAPublicKey());
    }

    [Fact]
    public async Task ChainExtractor_SplitsChainAndPfxIntoRoleNamedPems()
    {
        // A wildcard CN checks that "*" is written as "wildcard" in suggested file names.
        var pki = new TestPki("*.test.example");
        var dir = TestSetup.NewDir();
        var vm = new ChainExtractorViewModel();

        // The input order is root, leaf, intermediate; the results must come back server first,
        // then intermediate, then root.
        await vm.LoadFileAsync(pki.Write(dir, "chain.pem", TestPki.Pem(pki.Root, pki.Leaf, pki.Inter)));
        Assert.True(vm.ShowResults);
        // Each name joins the subject text, with spaces replaced by underscores, and a role
        // suffix.
        Assert.Equal(["wildcard.test.example_server.pem", "Test_Intermediate_CA_intermediate1.pem", "Test_Root_CA_root.pem"],
            vm.Certs.Select(c => c.SuggestedFilename));
        Assert.Equal(["SERVER", "INTERMEDIATE", "ROOT CA"], vm.Certs.Select(c => c.Badge));
        Assert.Equal(pki.Inter.RawData, X509Certificate2.CreateFromPem(vm.Certs[1].PemData).RawData);

        var pfx = pki.WritePfx(dir, "pw");
        // Reset clears the earlier results, and IsPfxPending is set by hand so the test can see a
        // successful load clear it.
        vm.Reset();
        vm.IsPfxPending = true;
        await vm.LoadPfxFileAsync(pfx, "nope");
        // A wrong password must flag the error and keep the password prompt visible.
        Assert.True(vm.HasPfxError);
        Assert.True(vm.ShowPfxPassword);
        await vm.LoadPfxFileAsync(pfx, "pw");
        // The correct password loads the leaf, intermediate and root from the PFX.
        Assert.Equal(3, vm.Certs.Count);
        Assert.False(vm.IsPfxPending);
    }

    [Theory]
    [InlineData("pem")]
    [InlineData("der")]
    [InlineData("p7b")]
    public async Task CryptWalk_LoadsDetails(string format)
    {
        var pki = new TestPki();
        var dir = TestSetup.NewDir();
        // The PEM and P7B files carry three certificates; the DER file carries only the leaf.
        var path = format switch
        {
            "pem" => pki.Write(dir, "c.pem", TestPki.Pem(pki.Leaf, pki.Inter, pki.Root)),
            "der" => pki.WriteDer(dir, "c.cer", pki.Leaf),
            _ => TestPki.WriteP7b(dir, "c.p7b", pki.Leaf, pki.Inter, pki.Root),
        };
        var vm = new CryptWalkViewModel();

        await vm.LoadFileAsync(path);

        Assert.False(vm.HasError, vm.ErrorMessage);
        Assert.Equal(format == "der" ? 1 : 3, vm.Certificates.Count);
        // Single fails the test if zero or several entries have the leaf's name.
        var leaf = vm.Certificates.Single(c => c.CommonName == "www.test.example");
        Assert.Equal("Server Certificate", leaf.CertTypeLabel);
        Assert.Equal(["DNS:www.test.example"], leaf.SANs);
        Assert.Equal("RSA 2048", leaf.KeyDescription);
        // The expiry must be UTC and equal to the certificate's NotAfter converted to UTC.
        Assert.Equal(DateTimeKind.Utc, leaf.ValidUntil!.Value.Kind);
        Assert.Equal(pki.Leaf.NotAfter.ToUniversalTime(), leaf.ValidUntil);
        if (format != "der")
            Assert.Contains(vm.Certificates, c => c.CertTypeLabel == "Root CA");
    }
}
