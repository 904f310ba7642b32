#!/usr/bin/env python3
"""Plain stand-in for the IXRIVIO-426 portable gas analyser, for the tests.

NOT the device's firmware: a Modbus RTU slave on a pseudo-terminal with a plain
table of 16-bit registers (0..2599) that writes change and reads return.

Start:  python3 ixrivio426.py   -> first stdout line is the slave pty path.
Runs until stdin closes or SIGTERM.  stdin, one word per line:
  badcrc   the next Modbus reply goes out with a corrupted CRC.

Modbus: functions 03, 06, 16; CRC-16/MODBUS, low byte first; bad CRC -> no
reply; other function -> exception 01; address outside the table -> exception
02 (bad count -> 03).  Answers its own address (register 7, initially 1) and
255, silently ignores other addresses.  Registers go high byte first; 32-bit
values take two registers, HIGH word at the lower address.
Registers: general 0..31, dynamic 100..130, sensor n (0..5) at 200+200n
(53 regs, see SENSOR_OFS), linearisation 2000+100n, correction 2040+100n.
Write side effects: reg 9 commands (buzzer 0xB0FF/0xB5E7 -> bit 2 of 18 and
130; 0xC000|mask / 0xC500|mask -> reg 9 reads 0xC0FF/0xC5FF once, then the
command value; 0xFAC5 snapshot table; 0xFAC0 restore it), reg 29 password ->
access level in 29 and 123 (1 admin, 2 service, 0 user), reg 7 new address
(after the reply), 19-20 time copied to 120-121, reg 26 = N -> after the echo
the last min(N, 30) archive records are sent as raw bytes (26 keeps 30).

Archive record, 40 bytes, little-endian, packed:
  0 rec_start u8 0xA5 | 1 sizeOfRecord u8 40 | 2-5 ID u32 (1..30)
  6 Event u8 (7 = periodic) | 7-10 date_time u32 (1704103200 + 60*(ID-1))
  11-12 status u16 0 | 13 temperature s8 23 | 14-15 pressure u16 10132 (0.01 kPa)
  16 val_bat u8 80 | 17-18 STATUS1 u16 | 19-20 STATUS2 u16
  21-26 sView_1..6 u8 (decimals: 1 for sensors 1-5, 0 for 6)
  27-38 Value_1..6 u16 (Value_n = 100*n + ID, Value_6 = 0)
  39 CRC_XOR = XOR of bytes 0..38
Adapter AT commands (ASCII, "\\r\\n"): AT, AT+NAME?, AT+NAME=<new>, AT+UPDATE.
"""
import os, select, signal, struct, sys, time, tty

NREGS = 2600
SENSOR_OFS = dict(Type=0, formula=1, adc=6, adc_zero=7, adc_span=8, gain=9,
                  units_meas=10, units_view=11, discr_meas=12, discr_view=13,
                  calibConc=14, Range=16, DeadZone=18, MolarMass=20,
                  Limit_1=22, Hysteresis_1=24, Signaling_1=26, Limit_2=27,
                  Hysteresis_2=29, Signaling_2=31, Limit_3=32, Hysteresis_3=34,
                  Signaling_3=36, Concentration=37, ex=39, Mes_PID=41, Per_PID=42,
                  TH_TC=43, LMP1=44, LMP2=45, Time_Warming=46, CalibDate=47,
                  CalibPeriod=49, Delta=50, DeltaPeriod=52)
FLOATS = {'calibConc', 'Range', 'DeadZone', 'MolarMass', 'Limit_1', 'Hysteresis_1',
          'Limit_2', 'Hysteresis_2', 'Limit_3', 'Hysteresis_3', 'Concentration', 'ex', 'Delta'}
# formula, type, units (1 %vol, 2 ppm, 4 mg/m3, 5 %LEL), decimals, range, calibConc,
# dead zone, molar mass, limits 1..3, concentration, adc
SENSORS = [('CH4', 1, 5, 1, 100.0, 50.0, 2.0, 16.04, 10.0, 20.0, 50.0, 1.5, 412),
           ('O2', 2, 1, 1, 30.0, 20.9, 0.2, 32.0, 19.5, 23.5, 18.0, 20.9, 2090),
           ('H2S', 3, 2, 1, 40.0, 20.0, 1.0, 34.08, 10.0, 20.0, 35.0, 0.5, 405),
           ('CO', 4, 2, 1, 500.0, 100.0, 2.0, 28.01, 20.0, 100.0, 200.0, 2.0, 420),
           ('SO2', 5, 4, 1, 20.0, 10.0, 0.5, 64.07, 5.0, 10.0, 15.0, 0.25, 403)]
NRECORDS = 30


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def frame(body):
    return bytes(body) + struct.pack('<H', crc16(body))


def put32(regs, a, v):
    regs[a], regs[a + 1] = v >> 16, v & 0xFFFF


def putf(regs, a, f):
    put32(regs, a, struct.unpack('>I', struct.pack('>f', f))[0])


def initial_table():
    r = [0] * NREGS
    r[0], r[3], r[4], r[5], r[6], r[7] = 0x4105, 0x0100, 0x0101, 0x0103, 0x0132, 1
    put32(r, 1, 426123456)
    put32(r, 10, 12345)                      # TimeWork
    put32(r, 12, 1698796800)                 # ManufDate 2023-11-01
    r[14], r[15], r[16], r[17], r[18] = 1234, 4321, 1, 30, 0
    put32(r, 19, 1704105000)                 # TimeSet
    put32(r, 21, 1704067200)                 # VerifDate 2024-01-01
    put32(r, 23, NRECORDS)                   # LastRecNumber
    r[25], r[26], r[27], r[28], r[29], r[30], r[31] = 0, NRECORDS, 60, 5, 0, (37 << 8) | 33, 365
    r[119], r[125], r[126] = 235, 80, 3900
    put32(r, 120, 1704105000)
    for n, (gas, typ, units, dec, rng, cal, dz, mm, l1, l2, l3, conc, adc) in enumerate(SENSORS):
        b = 200 + 200 * n
        v = dict(Type=typ, adc=adc, adc_zero=400, adc_span=2400, gain=1, units_meas=units,
                 units_view=units, discr_meas=dec, discr_view=dec, calibConc=cal, Range=rng,
                 DeadZone=dz, MolarMass=mm, Limit_1=l1, Hysteresis_1=1.0, Signaling_1=1,
                 Limit_2=l2, Hysteresis_2=1.0, Signaling_2=1, Limit_3=l3, Hysteresis_3=1.0,
                 Signaling_3=1, Concentration=conc, ex=0.0, Time_Warming=60,
                 CalibPeriod=180, Delta=5.0, DeltaPeriod=60)
        for k, x in v.items():
            if k in FLOATS:
                putf(r, b + SENSOR_OFS[k], x)
            else:
                r[b + SENSOR_OFS[k]] = x
        put32(r, b + SENSOR_OFS['CalibDate'], 1704067200)
        f = gas.encode().ljust(10, b'\0')
        for i in range(5):
            r[b + 1 + i] = (f[2 * i + 1] << 8) | f[2 * i]   # first char in the low byte
    sync(r)
    return r


def sync(r):
    """Dynamic ADC/Concentration of each sensor mirror its sensor block."""
    for n in range(6):
        b = 200 + 200 * n
        r[100 + 3 * n] = r[b + SENSOR_OFS['adc']]
        r[101 + 3 * n: 103 + 3 * n] = r[b + 37: b + 39]


def record(i):
    values = [100 * n + i for n in range(1, 6)] + [0]
    rec = struct.pack('<BBIBIHbHBHH6B6H', 0xA5, 40, i, 7, 1704103200 + 60 * (i - 1), 0, 23,
                      10132, 80, 0, 0, 1, 1, 1, 1, 1, 0, *values)
    x = 0
    for b in rec:
        x ^= b
    return rec + bytes([x])


class Device:
    def __init__(self, master):
        self.master = master
        self.regs = initial_table()
        self.factory = None
        self.calib_done = None      # value reg 9 reads after the "in process" read
        self.badcrc = False
        self.name = 'IXRIVIO-426'
        self.records = [record(i) for i in range(1, NRECORDS + 1)]
        self.buf = b''

    def send(self, data, modbus=True):
        if modbus and self.badcrc:
            data, self.badcrc = data[:-1] + bytes([data[-1] ^ 0xFF]), False
        while data:
            data = data[os.write(self.master, data):]

    def at(self, line):
        if line == 'AT':
            return 'AT\r\nOK\r\n'
        if line == 'AT+NAME?':
            return 'AT+NAME:%s\r\n' % self.name
        if line.startswith('AT+NAME='):
            self.name = line[8:]
            return 'OK\r\n'
        return 'OK\r\n' if line == 'AT+UPDATE' else '+ERROR\r\n'

    def store(self, a, v):
        r = self.regs
        if a == 29:
            r[29] = r[123] = 1 if v == r[14] else 2 if v == r[15] else 0
            return
        r[a] = v
        if a != 9:
            return
        if v == 0xB0FF:
            r[18] |= 4; r[130] |= 4
        elif v == 0xB5E7:
            r[18] &= ~4; r[130] &= ~4
        elif v & 0xFFC0 in (0xC000, 0xC500):
            r[9], self.calib_done = (0xC0FF if v & 0xFF00 == 0xC000 else 0xC5FF), v
        elif v == 0xFAC5:
            self.factory = list(r)
        elif v == 0xFAC0:
            self.regs = list(self.factory or initial_table())

    def request(self, req):
        """Handle one CRC-checked frame; returns (reply, extra bytes after it)."""
        addr, fc = req[0], req[1]
        r = self.regs
        if fc not in (3, 6, 16):
            return frame([addr, fc | 0x80, 1]), b''
        start, count = struct.unpack('>HH', req[2:6])
        if fc == 6:
            values, count = [count], 1
        if fc != 6 and not 1 <= count <= (125 if fc == 3 else 123):
            return frame([addr, fc | 0x80, 3]), b''
        if start + count > NREGS:
            return frame([addr, fc | 0x80, 2]), b''
        if fc == 3:
            reply = frame(bytes([addr, 3, 2 * count]) + struct.pack('>%dH' % count, *r[start:start + count]))
            if start <= 9 < start + count and self.calib_done is not None:
                r[9], self.calib_done = self.calib_done, None
            return reply, b''
        if fc == 16:
            if req[6] != 2 * count:
                return frame([addr, fc | 0x80, 3]), b''
            values = list(struct.unpack('>%dH' % count, req[7:7 + 2 * count]))
        old26 = r[26]
        for i, v in enumerate(values):
            self.store(start + i, v)
        r = self.regs
        extra = b''
        if start <= 26 < start + count:
            n = min(r[26], len(self.records))
            extra = b''.join(self.records[len(self.records) - n:]) if n else b''
            r[26] = old26
        if start <= 20 and start + count > 19:
            r[120:122] = r[19:21]
        sync(r)
        return (req[:8] if fc == 6 else frame(req[:6])), extra

    def feed(self, data):
        self.buf += data
        while self.buf:
            b = self.buf
            if b.startswith(b'AT') or b == b'A':
                if b'\r\n' not in b:
                    return
                line, self.buf = b.split(b'\r\n', 1)
                self.send(self.at(line.decode('latin-1')).encode('latin-1'), modbus=False)
                continue
            if len(b) < 2:
                return
            if b[1] in (3, 6):
                n = 8
            elif b[1] == 16:
                if len(b) < 7:
                    return
                n = 9 + b[6]
            else:   # unknown function: the shortest prefix with a valid CRC
                n = next((k for k in range(4, len(b) + 1) if crc16(b[:k]) == 0), None)
                if n is None:
                    return
            if len(b) < n:
                return
            req, self.buf = b[:n], b[n:]
            if crc16(req) != 0 or req[0] not in (self.regs[7], 255):
                continue
            reply, extra = self.request(req)
            self.send(reply)
            self.send(extra, modbus=False)


def main():
    master, slave = os.openpty()
    tty.setraw(slave)               # raw, no echo; the slave fd stays open so the
    print(os.ttyname(slave), flush=True)   # master never sees a hang-up
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    dev, line, last = Device(master), b'', time.monotonic()
    while True:
        ready, _, _ = select.select([master, 0], [], [], 0.5)
        if master in ready:
            dev.feed(os.read(master, 4096))
            last = time.monotonic()
        elif dev.buf and time.monotonic() - last > 1.0:
            dev.buf = b''           # a stale partial frame: drop it, resync
        if 0 in ready:
            data = os.read(0, 1024)
            if not data:
                return
            line += data
            while b'\n' in line:
                word, line = line.split(b'\n', 1)
                if word.strip() == b'badcrc':
                    dev.badcrc = True


if __name__ == '__main__':
    main()
