/*
 * JSON shape of the decrypted host file; ParseSuccessfulHost reads Prod from it.
 */
namespace App.Helpers.Worker.HttpHandler {

    public class Host {
        public string Prod { get; set; }

        public string Test { get; set; }
    }
}
