/* Stand-in for the native signing library vrc_fast_crypto: Ed25519 over Debian's libsodium. */
#include <stdint.h>
#include <sodium.h>

enum { SUCCESS = 0x00, INVALID_VERIFY_KEY = 0x01, VERIFICATION_FAILED = 0x02, PANIC = 0xFF };

static int ready(void)
{
    return sodium_init() >= 0;
}

void get_sizes(uint64_t *public_key_length, uint64_t *secret_key_length, uint64_t *signature_length)
{
    *public_key_length = crypto_sign_PUBLICKEYBYTES;
    *secret_key_length = crypto_sign_SECRETKEYBYTES;
    *signature_length = crypto_sign_BYTES;
}

uint8_t generate_signing_key(uint8_t *secret_key, uint8_t *verify_key)
{
    if (!ready() || crypto_sign_keypair(verify_key, secret_key) != 0)
        return PANIC;
    return SUCCESS;
}

uint8_t sign_message(const uint8_t *signing_key, const uint8_t *message, uint64_t message_length, uint8_t *signature)
{
    if (!ready() || crypto_sign_detached(signature, NULL, message, message_length, signing_key) != 0)
        return PANIC;
    return SUCCESS;
}

uint8_t verify_message(const uint8_t *verify_key, const uint8_t *message, uint64_t message_length, const uint8_t *signature)
{
    unsigned char curve_key[crypto_scalarmult_curve25519_BYTES];
    if (!ready())
        return PANIC;
    /* A key that is not a valid point on the curve cannot verify anything. */
    if (crypto_sign_ed25519_pk_to_curve25519(curve_key, verify_key) != 0)
        return INVALID_VERIFY_KEY;
    if (crypto_sign_verify_detached(signature, message, message_length, verify_key) != 0)
        return VERIFICATION_FAILED;
    return SUCCESS;
}
