/*
 * Keeps one inf document for each of six fixed driver inf file names and parses them from the
 * folders where their driver bundles were extracted. The constructor creates the documents through
 * the supplied factory. Load must be called after the bundles in the driver repository have been
 * extracted, and it checks each bundle and file before handing the path to the parser.
 */
using SetupRST.Tools;
using System;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;

namespace Core.Inf
{
    public class InfRepository : IInfRepository
    {
        private IInfDocument _vmdInfDocument;
        private IInfDocument _ahciInfDocument;
        private IInfDocument _raidInfDocument;
        private IInfDocument _hsaComponentInfDocument;
        private IInfDocument _hsaExtensionInfDocument;
        private IInfDocument _pinningComponentInfDocument;
        
        private readonly IFileSystem _fileSystem;
        private readonly IInfParser _parser;

        public InfRepository(Func<string, IInfDocument> infFactory, IInfParser infParser, IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _parser = infParser;

            // Each name is the file looked for inside its bundle folder; as Load shows, the AHCI
            // and RAID infs both come from the legacy driver bundle.
            _vmdInfDocument = CreateInf("iaStorVD.inf", infFactory);
            _ahciInfDocument = CreateInf("iaAHCIC.inf", infFactory);
            _raidInfDocument = CreateInf("iaStorAC.inf", infFactory);
            _hsaComponentInfDocument = CreateInf("iaStorHsaComponent.inf", infFactory);
            _hsaExtensionInfDocument = CreateInf("iaStorHsa_Ext.inf", infFactory);
            _pinningComponentInfDocument = CreateInf("iaStorPinningComponent.inf", infFactory);

            _fileSystem.ThrowOnNull(nameof(_fileSystem));
            _parser.ThrowOnNull(nameof(_parser));
        }

        public IInfDocument VmdInfDocument => _vmdInfDocument;
        public IInfDocument AhciInfDocument => _ahciInfDocument;
        public IInfDocument RaidInfDocument => _raidInfDocument;
        public IInfDocument HsaComponentInfDocument => _hsaComponentInfDocument;
        public IInfDocument HsaExtensionInfDocument => _hsaExtensionInfDocument;
        public IInfDocument PinningComponentInfDocument => _pinningComponentInfDocument;

        public void Load(IDriverRepository driverBundles)
        {
            // The first failing document stops the sequence with an exception, so the documents
            // after it are not parsed.
            Load(AhciInfDocument, driverBundles.LegacyDriver);
            Load(RaidInfDocument, driverBundles.LegacyDriver);
            Load(VmdInfDocument, driverBundles.VmdDriver);
            Load(HsaComponentInfDocument, driverBundles.HsaComponent);
            Load(HsaExtensionInfDocument, driverBundles.HsaExtension);
            Load(PinningComponentInfDocument, driverBundles.PinningComponent);
        }

        private void Load(IInfDocument document, IDriverBundle driverBundle)
        {
            // A missing or not yet extracted bundle throws Setup_DriverNotExtracted; the ?. keeps
            // building the message from failing when the bundle is null.
            if (driverBundle.IsNull() || !driverBundle.IsExtracted)
            {
                throw new SetupException(InternalErrorCode.Setup_DriverNotExtracted, $"Driver bundle {driverBundle?.Name} was not extracted before loading inf {document.Name}");
            }
            // The inf is expected directly in the bundle folder, for example the bundle Path
            // combined with "iaStorAC.inf".
            var path = _fileSystem.Path.Combine(driverBundle.Path, document.Name);
            if (!_fileSystem.File.Exists(path))
            {
                throw new InfDocumentException(InternalErrorCode.InfDocument_InfNotExist, $"Coudn't find {document.Name} in selected path");
            }

            document = _parser.Parse(path, document);
        }

        private IInfDocument CreateInf(string name, Func<string, IInfDocument> factory)
        {
            var result = factory.Invoke(name);
            // A factory that returns null makes construction throw, naming the inf file that
            // failed.
            result.ThrowOnNull(name);
            return result;
        }
    }
}
