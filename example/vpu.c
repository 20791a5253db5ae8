/* A small target application (VPU) for the host PC: the SIL target of the example and the tests. */

#define SERVICE_MESSAGE 0x01000000u

int counter = 40;
float gains[4] = { 0.5f, 1.0f, 1.5f, 2.0f };
struct { char mode; int setpoint; float limits[2]; } controller = { 'A', 100, { -10.0f, 10.0f } };
struct { short x; short y; } points[3] = { { 1, 2 }, { 3, 4 }, { 5, 6 } };

/* The host's callback, set by the simulation router; its result is kept in callback_result. */
unsigned int (*tlsr_callback)(unsigned int id);
unsigned int callback_result = 0xffffffffu;

void step(void)
{
    counter++;
    if (tlsr_callback)
    {
        callback_result = tlsr_callback(SERVICE_MESSAGE | (unsigned int)counter);
    }
}
