/*
 * Checks that IniFile.Read matches a key only inside the requested section and gives an empty
 * string instead of throwing when the key, section or file is absent.
 */
using System;
using System.IO;
using Xunit;

namespace RepartosNet.Tests
{
    /// <summary>
    /// The [RepartosAPP] settings of ges00net{Comun}.ini that switch the sync and the e-mails on.
    /// </summary>
    public class IniFileTests : IDisposable
    {
        private readonly string Fichero = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        public IniFileTests()
        {
            // The fixture puts the same key in another section with a different value, adds a
            // comment line, and writes the wanted key in other casing with spaces around '='. Read
            // must skip the first two and still find the third.
            File.WriteAllLines(Fichero, new[]
            {
                "[Otra]",
                "emailautomatico=0",
                "[RepartosAPP]",
                "; comentario",
                "EmailAutomatico = 1",
                "dbhost=localhost",
            });
        }

        public void Dispose() => File.Delete(Fichero);

        [Fact]
        public void Read_GivesTheKeyOfItsOwnSection()
        {
            var ini = new IniFile(Fichero);
            Assert.Equal("1", ini.Read("RepartosAPP", "emailautomatico"));
            Assert.Equal("localhost", ini.Read("RepartosAPP", "dbhost"));
        }

        [Fact]
        public void Read_GivesEmptyWhenTheKeySectionOrFileIsAbsent()
        {
            Assert.Equal("", new IniFile(Fichero).Read("RepartosAPP", "dbpass"));
            Assert.Equal("", new IniFile(Fichero).Read("Nada", "emailautomatico"));
            // The ".no" suffix names a file that never exists, so this covers the missing-file
            // case.
            Assert.Equal("", new IniFile(Fichero + ".no").Read("RepartosAPP", "emailautomatico"));
        }
    }
}
